namespace Client.UI.Data
{
    /// <summary>
    /// Identifies which position view is shown, for equity and option positions as well as the
    /// portfolio summary.
    /// </summary>
    public enum PositionViewType
    {
        None = 0,
        PositionWindow = 1,
        FilteredPosition = 2,
        PositionWindowPersisted = 3,
        OptionPositionWindow = 4,
        OptionFilteredPosition = 5,
        OptionPositionWindowPersisted = 6,
        PortfolioSummary = 7
    }
}
