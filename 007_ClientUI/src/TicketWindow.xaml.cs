using Client.UI.Managers;
using Client.UI.ViewModels;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// Equity ticket window; its XAML builds TicketWindowViewModel unless WindowManager passes a
    /// data context, and hosts the stock ticket (quote line and quick entry view) under it.
    /// </summary>
    public partial class TicketWindow
    {
        public TicketWindow() => InitializeComponent();

        /// <summary>
        /// The application shortcuts are built on this window's thread, kept by the view model and
        /// bound to this window, as the main bar does.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is TicketWindowViewModel viewModel)
            {
                viewModel.MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
                InputBindings.AddRange(viewModel.MyInputBindings);
            }
        }
    }
}
