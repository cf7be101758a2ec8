namespace Client.UI.Views
{
    /// <summary>
    /// The position ticker's colours, edited in a flyout.
    /// </summary>
    public partial class TickerSettingsView
    {
        public TickerSettingsView()
        {
            InitializeComponent();
        }
    }
}
