namespace Client.UI
{
    /// <summary>
    /// Stock locate window; its XAML builds StockLocateWindowViewModel unless WindowManager passes a
    /// data context, and shows the locate request fields and grids of a StockLocateViewModel.
    /// </summary>
    public partial class StockLocateWindow
    {
        public StockLocateWindow() => InitializeComponent();
    }
}
