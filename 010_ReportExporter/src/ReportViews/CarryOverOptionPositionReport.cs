using DevExpress.XtraReports.UI;

namespace ReportExporter.ReportViews;

/// <summary>
/// One row per carried-over option position, with its close price and MPID.
/// </summary>
public class CarryOverOptionPositionReport : XtraReport
{
}
