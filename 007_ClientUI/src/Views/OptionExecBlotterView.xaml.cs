using Client.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for OptionExecBlotterView.xaml
    /// </summary>
    public partial class OptionExecBlotterView
    {
        public OptionExecBlotterView()
        {
            // Loads the XAML; any code that reads named elements must run after this call.
            InitializeComponent();
        }

        /// <summary>
        /// The view model loads the application shortcuts, which are bound to this view; the tab
        /// loads the view again each time it is shown, so they replace the earlier ones.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is OptionExecBlotterViewModel viewModel)
            {
                viewModel.Onload();
                InputBindings.Clear();
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
