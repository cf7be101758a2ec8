// Stand-in for an unserved library, written from its callers: types the WPF client only names (compile-only; the grid side gives them meaning).
using System.ComponentModel;

namespace DevExpress.Data
{
    public class RealTimeSource : Component
    {
        public object DataSource { get; set; }
    }

    public class RealTimeProxyForObject
    {
        public Dictionary<RealTimePropertyDescriptor, object> Content { get; } = new Dictionary<RealTimePropertyDescriptor, object>();
    }

    public abstract class RealTimePropertyDescriptor : PropertyDescriptor
    {
        protected RealTimePropertyDescriptor(string name) : base(name, null)
        {
        }
    }
}

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
    }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }
}

namespace DevExpress.Utils.Localization
{
    public abstract class XtraLocalizer<T> where T : struct
    {
        public static XtraLocalizer<T> Active { get; set; }

        protected virtual void PopulateStringTable()
        {
        }

        /// <summary>
        /// This stub throws the string away. DevExpress adds it to the localizer's table, so here
        /// no id ever gets its text.
        /// </summary>
        protected void AddString(T id, string str)
        {
        }
    }
}

namespace DevExpress.Export
{
    public enum ExportType { WYSIWYG }
}

namespace DevExpress.XtraPrinting
{
    public enum TextExportMode { Text }

    public class CsvExportOptionsEx
    {
        public TextExportMode TextExportMode { get; set; }
    }

    public class XlsExportOptionsEx
    {
        public DevExpress.Export.ExportType ExportType { get; set; }
        public TextExportMode TextExportMode { get; set; }
    }

    public class XlsxExportOptionsEx
    {
        public DevExpress.Export.ExportType ExportType { get; set; }
        public TextExportMode TextExportMode { get; set; }
    }
}
