using Client.UI.ViewModels;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for BuyingPowerWindow.xaml
    /// </summary>
    public partial class BuyingPowerWindow : ThemedWindow
    {
        public BuyingPowerWindow()
        {
            // A data context passed to WindowManager replaces this one when the window is shown.
            DataContext = new BuyingPowerWindowViewModel();
            InitializeComponent();
        }
    }
}
