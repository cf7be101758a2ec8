using System.Windows;

namespace Client.UI.Data
{
    /// <summary>
    /// An open window as the window manager keeps it, with what is needed to open it again.
    /// </summary>
    public class WindowInfo
    {
        public string WindowId { get; set; }
        public string WindowKey { get; set; }
        public string ReferenceId { get; set; }
        public Window Window { get; set; }
        public object DataContext { get; set; }
        public bool IsDialog { get; set; }
        public bool IsShowNearMouse { get; set; }
        public bool IsByPassPackageRequirement { get; set; }
        public bool IsMainThreadWindow { get; set; } = true;
        public bool IsClosing { get; set; }
    }
}
