namespace Client.UI
{
    /// <summary>
    /// Equity ticket window; its XAML builds TicketWindowViewModel unless WindowManager passes a
    /// data context, and hosts the stock ticket (quote line and quick entry view) under it.
    /// </summary>
    public partial class TicketWindow
    {
        public TicketWindow() => InitializeComponent();
    }
}
