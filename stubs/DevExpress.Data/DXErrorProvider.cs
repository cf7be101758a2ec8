// Stand-in for an unserved library, written from its callers: per-cell error information a grid asks data objects for.
namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Warning, Critical }

    public class ErrorInfo
    {
        public string ErrorText { get; set; } = string.Empty;
        public ErrorType ErrorType { get; set; }
    }

    public interface IDXDataErrorInfo
    {
        void GetPropertyError(string propertyName, ErrorInfo info);
        void GetError(ErrorInfo info);
    }
}
