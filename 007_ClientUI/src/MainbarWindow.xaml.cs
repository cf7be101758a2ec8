using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// The main bar: opens the other windows and the market tickers, and shows the connection
    /// state of the endpoints.
    /// </summary>
    public partial class MainbarWindow
    {
        public MainbarWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new MainbarWindowViewModel());
        }

        /// <summary>
        /// The application shortcuts are loaded by the view model and bound to this window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainbarWindowViewModel viewModel)
            {
                viewModel.LoadShorcuts();
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
