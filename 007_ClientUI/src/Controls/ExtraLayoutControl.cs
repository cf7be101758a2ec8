/*
 * Extends the DevExpress layout control and group so that, while a layout is read from XML, an
 * element ID that the base lookup cannot resolve gets a newly generated control instead of
 * nothing. ReadChildFromXML parses each child's ControlType attribute into a field, and
 * FindByXMLID later passes that field and the ID to LayoutControlHelper.GenerateControl. It then
 * hands the new element and ID to LayoutControlHelper.info on the owning layout control. Group
 * creation is overridden so that nested groups are ExtraLayoutGroup and behave the same way.
 */
using Client.UI.Utilities;
using DevExpress.Xpf.LayoutControl;
using System.Collections;
using System.Windows;
using System.Xml;

using readType = Client.UI.Data.ControlType;

namespace Client.UI.Controls
{
    public class ExtraLayoutControl : LayoutControl
    {
        /// <summary>
        /// Holds the last ControlType attribute read. A child without the attribute keeps the
        /// previous value, and before any attribute is read it is the enum's default.
        /// </summary>
        private readType readControlType;

        protected override FrameworkElement FindByXMLID(string id)
        {
            var el = base.FindByXMLID(id);
            // Only IDs that the base lookup cannot find reach control generation.
            if (el != null) return el;

            var newEl = LayoutControlHelper.GenerateControl(id, readControlType);
            LayoutControlHelper.info.Invoke(this.GetLayoutControl(), new object[] { newEl, id });

            return newEl;
        }

        protected override FrameworkElement ReadChildFromXML(XmlReader xml, IList children, int index)
        {
            string typeBuild = xml.GetAttribute("ControlType");
            if (typeBuild != null)
            {
                // Enum.Parse throws if the attribute names no ControlType member, which aborts
                // this child's read.
                readControlType = System.Enum.Parse<readType>(typeBuild);
            }

            return base.ReadChildFromXML(xml, children, index);
        }

        public override LayoutGroup CreateGroup()
        {
            return new ExtraLayoutGroup();
        }

        protected override System.Type GetGroupType()
        {
            return typeof(ExtraLayoutGroup);
        }
    }


    public class ExtraLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// This is separate from the control's field, so a group generates controls from the types
        /// its own children declared.
        /// </summary>
        private readType readControlType;

        protected override System.Type GetGroupType()
        {
            return typeof(ExtraLayoutGroup);
        }
        protected override FrameworkElement FindByXMLID(string id)
        {
            var el = base.FindByXMLID(id);
            if (el != null) return el;

            var newEl = LayoutControlHelper.GenerateControl(id, readControlType);
            LayoutControlHelper.info.Invoke(this.GetLayoutControl(), new object[] { newEl, id });

            return newEl;
        }

        protected override FrameworkElement ReadChildFromXML(XmlReader xml, IList children, int index)
        {
            string typeBuild = xml.GetAttribute("ControlType");
            if (typeBuild != null)
            {
                readControlType = System.Enum.Parse<readType>(typeBuild);
            }

            return base.ReadChildFromXML(xml, children, index);
        }
    }
}
