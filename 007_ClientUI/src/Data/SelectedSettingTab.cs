namespace Client.UI.Data
{
    /// <summary>
    /// Identifies the settings tab to show, one for each window area. Explicit values from 0 to 16
    /// give each tab a fixed number.
    /// </summary>
    public enum SelectedSettingTab
    {
        General = 0,
        EquityTicket = 1,
        OptionTicket = 2,
        ComplexTicket = 3,
        LevelII = 4,
        MKTWatch = 5,
        OptMKTWatch = 6,
        Blotter = 7,
        BlotterOptionTrade = 8,
        BlotterHistory = 9,
        Positions = 10,
        OptionPositions = 11,
        Chart = 12,
        Locate = 13,
        FilteredRecord = 14,
        FeeAndCommission = 15,
        PortfolioSummary= 16
    }
}
