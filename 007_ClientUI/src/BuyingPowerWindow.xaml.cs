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

        /// <summary>
        /// The application shortcuts of the view model are bound to this window, as the main bar
        /// binds its own.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is BuyingPowerWindowViewModel viewModel)
                InputBindings.AddRange(viewModel.MyInputBindings);
        }
    }
}
