/*
 * Holds one permission flag per window or feature for a role; every flag defaults to false, so a
 * new instance allows nothing until each flag is set.
 */
namespace Client.LibBO.StaticData;

public class WindowRole
{
    public bool IsTicketAllowed { get; set; }
    public bool IsBlottersAllowed { get; set; }
    public bool IsLevelIIAllowed { get; set; }
    public bool IsMarketWatchAllowed { get; set; }
    public bool IsExchangeAgreementAllowed { get; set; }
    public bool IsPositionAllowed { get; set; }
    public bool IsPositionAuditTrailAllowed { get; set; }
    public bool IsChartsAllowed { get; set; }
    public bool IsLocateAllowed { get; set; }
    public bool IsChatAllowed { get; set; }
    public bool IsMarketTickerAllowed { get; set; }
    public bool IsClockAllowed { get; set; }
    public bool IsAdminWindowAllowed { get; set; }
    public bool IsThemeAllowed { get; set; }
    public bool IsTimeSeriesAllowed { get; set; }
    public bool IsBuyingPowerAllowed { get; set; }
    /// <summary>
    /// Set independently of IsBlottersAllowed; neither flag implies the other.
    /// </summary>
    public bool IsUnknownAccountBlottersAllowed { get; set; }
}
