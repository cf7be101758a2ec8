using DevExpress.XtraReports.UI;

namespace ReportExporter.ReportViews;

/// <summary>
/// One row per equity order audit-trail record.
/// </summary>
public class OrderAuditTrailReport : XtraReport
{
}
