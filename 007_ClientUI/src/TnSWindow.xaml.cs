namespace Client.UI
{
    /// <summary>
    /// Time and sales window; its XAML builds TnSWindowViewModel unless WindowManager passes a data
    /// context, and shows the trades of a TnSViewModel under it.
    /// </summary>
    public partial class TnSWindow
    {
        public TnSWindow() => InitializeComponent();

        /// <summary>
        /// The application shortcuts of the view model are bound to this window, as the main bar
        /// binds its own.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is ViewModels.TnSWindowViewModel viewModel)
                InputBindings.AddRange(viewModel.MyInputBindings);
        }
    }
}
