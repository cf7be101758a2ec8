namespace Client.UI.Data
{
    /// <summary>
    /// The trader's package: per window whether it may be opened, how many at once, and its
    /// permissions. Read from the "Package" static-data row.
    /// </summary>
    public class Package
    {
        public WindowPackage AdminWindow { get; set; }
        public WindowPackage BlotterOptionTradeWindow { get; set; }
        public WindowPackage BlottersWindow { get; set; }
        public WindowPackage BuyingPowerWindow { get; set; }
        public WindowPackage ChartsWindow { get; set; }
        public WindowPackage ChatWindow { get; set; }
        public WindowPackage ClockWindow { get; set; }
        public WindowPackage ComplexTicketWindow { get; set; }
        public WindowPackage ExchangeAgreementWindow { get; set; }
        public WindowPackage FeeAndCommissionWindow { get; set; }
        public WindowPackage HistoricalOrdersWindow { get; set; }
        public WindowPackage LevelIIWindow { get; set; }
        public WindowPackage LocateWindow { get; set; }
        public WindowPackage MarketTickerWindow { get; set; }
        public WindowPackage MarketWatchWindow { get; set; }
        public WindowPackage OptionPositionWindow { get; set; }
        public WindowPackage OptionTicketWindow { get; set; }
        public WindowPackage OptionsMarketWatchWindow { get; set; }
        public WindowPackage PortfolioSummaryWindow { get; set; }
        public WindowPackage PositionAuditTrailWindow { get; set; }
        public WindowPackage PositionWindow { get; set; }
        public WindowPackage TicketWindow { get; set; }
        public WindowPackage TimeSeriesWindow { get; set; }
        public WindowPackage UnknownAccountBlottersWindow { get; set; }
    }

    /// <summary>
    /// One window's part of the package; NumberOfWindowsAllowed 0 means no limit.
    /// </summary>
    public class WindowPackage
    {
        public bool IsWindowAllowed { get; set; }
        public int NumberOfWindowsAllowed { get; set; }
        public List<Permission> WindowPermissions { get; set; }
    }

    /// <summary>
    /// A named permission of a window or of the trader.
    /// </summary>
    public class Permission
    {
        public string Name { get; set; }
        public bool IsEnable { get; set; }
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// Names of the window permissions.
    /// </summary>
    public enum WindowPermissions
    {
        IsOrderCreationAllowed,
        IsModifyCancelAllowed,
        IsLocateAllowed,
        AllowPaginationBlotter
    }

    public enum PackageRequestType
    {
        // A request with a reply on the query endpoint (RequestType.Set), as 2 would open a subscription.
        PositionDeletion = 3
    }
}
