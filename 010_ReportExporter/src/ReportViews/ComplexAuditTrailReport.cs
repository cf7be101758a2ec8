using DevExpress.XtraReports.UI;

namespace ReportExporter.ReportViews;

/// <summary>
/// One row per option or complex order audit-trail record.
/// </summary>
public class ComplexAuditTrailReport : XtraReport
{
}
