using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for BlotterOptionTradeWindow.xaml
    /// </summary>
    public partial class BlotterOptionTradeWindow : ThemedWindow
    {
        public BlotterOptionTradeWindow()
        {
            // Set before the markup loads, so the tabs find their parent at once; a data context
            // passed to WindowManager replaces it when the window is shown.
            DataContext = ViewModelSource.Create(() => new BlotterOptionTradeWindowViewModel());
            InitializeComponent();
        }

        /// <summary>
        /// The application shortcuts loaded by the view model are bound to this window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is BlotterOptionTradeWindowViewModel viewModel)
            {
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
