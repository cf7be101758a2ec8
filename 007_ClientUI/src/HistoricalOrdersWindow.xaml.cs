using Client.UI.ViewModels;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for HistoricalOrdersWindow.xaml
    /// </summary>
    public partial class HistoricalOrdersWindow : ThemedWindow
    {
        public HistoricalOrdersWindow()
        {
            // A data context passed to WindowManager replaces this one when the window is shown.
            DataContext = new BlotterHistoryWindowViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// The application shortcuts loaded by the view model are bound to this window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is BlotterHistoryWindowViewModel viewModel)
            {
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
