using Client.UI.ViewModels.Complex;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for ComplexAuditTrailWindow.xaml
    /// </summary>
    public partial class ComplexAuditTrailWindow : ThemedWindow
    {
        public ComplexAuditTrailWindow()
        {
            // Set before the markup loads, so the view finds its parent at once; the view model
            // that ActionManager passes replaces it when the window is shown.
            DataContext = ViewModelSource.Create(() => new ComplexAuditTrailWindowViewModel());
            InitializeComponent();
        }
    }
}
