using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for OrderAuditTrailWindow.xaml
    /// </summary>
    public partial class OrderAuditTrailWindow : ThemedWindow
    {
        public OrderAuditTrailWindow()
        {
            // Set before the markup loads, so the view finds its parent at once; the view model
            // that ActionManager passes replaces it when the window is shown.
            DataContext = ViewModelSource.Create(() => new OrderAuditTrailWindowViewModel());
            InitializeComponent();
        }
    }
}
