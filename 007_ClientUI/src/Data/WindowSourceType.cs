namespace Client.UI.Data
{
    /// <summary>
    /// Identifies the window that a ticket populate request came from, such as a market watch,
    /// blotter, position or portfolio summary window.
    /// </summary>
    public enum WindowSourceType
    {
        None=0,
        OptionsMarketWatch=1,
        EquityMarketWatch=2,
        EquityPosition=3,
        ComplexOrderBlotter=4,
        OptionsOrderBlotter=5,
        OptionPosition=6,
        PortfolioSummary=7,
    }
}
