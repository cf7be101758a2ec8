// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: DevExpress.Xpf.LayoutControl.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace DevExpress.Xpf.LayoutControl
{
    public delegate void LayoutControlReadElementFromXMLEventHandler(object sender, LayoutControlReadElementFromXMLEventArgs e);
    public delegate void LayoutControlWriteElementToXMLEventHandler(object sender, LayoutControlWriteElementToXMLEventArgs e);

    public class LayoutGroup : Panel
    {
        public Orientation Orientation { get; set; }

        public LayoutControl GetLayoutControl()
        {
            for (DependencyObject element = this; element != null; element = LogicalTreeHelper.GetParent(element))
                if (element is LayoutControl layoutControl)
                    return layoutControl;
            return null;
        }

        public virtual LayoutGroup CreateGroup() => (LayoutGroup)Activator.CreateInstance(GetGroupType());
        protected virtual Type GetGroupType() => typeof(LayoutGroup);
        protected virtual FrameworkElement FindByXMLID(string id) => FindName(id) as FrameworkElement;
        protected virtual FrameworkElement ReadChildFromXML(XmlReader xml, IList children, int index) => null;
    }

    public class LayoutControl : LayoutGroup
    {
        public ObservableCollection<FrameworkElement> AvailableItems { get; } = new ObservableCollection<FrameworkElement>();
        public static readonly DependencyProperty IsCustomizationProperty = DependencyProperty.Register(
            "IsCustomization", typeof(bool), typeof(LayoutControl));

        public bool IsCustomization
        {
            get => (bool)GetValue(IsCustomizationProperty);
            set => SetValue(IsCustomizationProperty, value);
        }

        public event EventHandler IsCustomizationChanged;
        public event LayoutControlReadElementFromXMLEventHandler ReadElementFromXML;
        public event LayoutControlWriteElementToXMLEventHandler WriteElementToXML;
        public void OptimizeLayout() { }
        public void UpdateWindowSize() { }
        /// <summary>
        /// Reads nothing and leaves the layout as it is in this stub, unlike DevExpress, where it
        /// rebuilds groups and items from XML written by WriteToXML.
        /// </summary>
        public void ReadFromXML(XmlReader xml) { }
        /// <summary>
        /// Writes nothing to the writer here, whereas DevExpress writes the layout tree and its
        /// element properties.
        /// </summary>
        public void WriteToXML(XmlWriter xml) { }
        // Found by name through reflection (LayoutControlHelper): names an element read back from XML.
        private void SetID(FrameworkElement element, string id) => element.Name = id;
    }

    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label", typeof(object), typeof(LayoutItem));

        public object Label
        {
            get => GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }

    public class LayoutControlReadElementFromXMLEventArgs : EventArgs
    {
        public FrameworkElement Element { get; set; }
    }

    public class LayoutControlWriteElementToXMLEventArgs : EventArgs
    {
        public FrameworkElement Element { get; }
        public XmlWriter Xml { get; }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class DependencyObjectXmlExtensions
    {
        public static void WritePropertyToXML(this DependencyObject obj, XmlWriter xml, DependencyProperty property, string propertyName) { }
    }
}
