using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for FeeAndCommissionWindow.xaml
    /// </summary>
    public partial class FeeAndCommissionWindow : ThemedWindow
    {
        public FeeAndCommissionWindow()
        {
            // A data context passed to WindowManager replaces this one when the window is shown.
            DataContext = ViewModelSource.Create(() => new FeeAndCommissionWindowViewModel());
            InitializeComponent();
        }
    }
}
