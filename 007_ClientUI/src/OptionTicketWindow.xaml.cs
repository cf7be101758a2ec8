namespace Client.UI
{
    /// <summary>
    /// Option ticket window; its XAML builds OptionTicketWindowViewModel unless WindowManager passes a
    /// data context, and hosts OptionTicketView.
    /// </summary>
    public partial class OptionTicketWindow
    {
        public OptionTicketWindow() => InitializeComponent();
    }
}
