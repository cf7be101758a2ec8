namespace Client.UI
{
    /// <summary>
    /// Stock locate window; its XAML builds StockLocateWindowViewModel unless WindowManager passes a
    /// data context, and shows the locate request fields and grids of a StockLocateViewModel.
    /// </summary>
    public partial class StockLocateWindow
    {
        public StockLocateWindow() => InitializeComponent();

        /// <summary>
        /// The application shortcuts of the view model are bound to this window, as the main bar
        /// binds its own.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is ViewModels.StockLocateWindowViewModel viewModel)
                InputBindings.AddRange(viewModel.MyInputBindings);
        }
    }
}
