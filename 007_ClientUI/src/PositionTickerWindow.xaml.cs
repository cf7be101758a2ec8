namespace Client.UI
{
    /// <summary>
    /// The position ticker: the trader's open equity positions with their unrealized P&amp;L.
    /// </summary>
    public partial class PositionTickerWindow
    {
        public PositionTickerWindow() => InitializeComponent();
    }
}
