using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for BlotterWindow.xaml
    /// </summary>
    public partial class BlotterWindow : ThemedWindow
    {
        public BlotterWindow()
        {
            // Set before the markup loads, so the tabs find their parent at once; a data context
            // passed to WindowManager replaces it when the window is shown.
            DataContext = ViewModelSource.Create(() => new BlotterWindowViewModel());
            InitializeComponent();
        }

        /// <summary>
        /// The application shortcuts loaded by the view model are bound to this window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is BlotterWindowViewModel viewModel)
            {
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }

        /// <summary>
        /// The executions tab loads its view model's application shortcuts and binds them to its
        /// panel; the tab is loaded again each time it is shown, so they replace the earlier ones.
        /// </summary>
        private void Executions_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DockPanel panel && panel.DataContext is ExecBlotterViewModel viewModel)
            {
                viewModel.Onload();
                panel.InputBindings.Clear();
                panel.InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
