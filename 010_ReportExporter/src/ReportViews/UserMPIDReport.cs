using DevExpress.XtraReports.UI;

namespace ReportExporter.ReportViews;

/// <summary>
/// One row per user with its booth name and firm IMID (Model.UserMPIDModel).
/// </summary>
public class UserMPIDReport : XtraReport
{
}
