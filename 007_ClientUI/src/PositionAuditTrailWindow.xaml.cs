using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for PositionAuditTrailWindow.xaml
    /// </summary>
    public partial class PositionAuditTrailWindow : ThemedWindow
    {
        public PositionAuditTrailWindow()
        {
            // A data context passed to WindowManager replaces this one when the window is shown.
            DataContext = ViewModelSource.Create(() => new PositionAuditTrailWindowViewModel());
            InitializeComponent();
        }
    }
}
