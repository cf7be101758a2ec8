namespace Client.UI
{
    /// <summary>
    /// Options market watch window; its XAML builds OptionMktWatchWindowViewModel unless WindowManager
    /// passes a data context, and hosts OptionsMarketWatchView on the panel view model it creates
    /// when loaded.
    /// </summary>
    public partial class OptionsMarketWatchWindow
    {
        public OptionsMarketWatchWindow() => InitializeComponent();
    }
}
