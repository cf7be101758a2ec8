using Client.UI.Managers;
using Client.UI.ViewModels;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// Option ticket window; its XAML builds OptionTicketWindowViewModel unless WindowManager passes a
    /// data context, and hosts OptionTicketView.
    /// </summary>
    public partial class OptionTicketWindow
    {
        public OptionTicketWindow() => InitializeComponent();

        /// <summary>
        /// The application shortcuts are built on this window's thread, kept by the view model and
        /// bound to this window, as the main bar does.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is OptionTicketWindowViewModel viewModel)
            {
                viewModel.MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
