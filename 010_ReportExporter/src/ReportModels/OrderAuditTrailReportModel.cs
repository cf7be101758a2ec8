using ReportExporter.ReportViews;

namespace ReportExporter.ReportModels;

/// <summary>
/// Exports the equity order audit trail through BaseReportModel into OrderAuditTrailReport.
/// </summary>
public class OrderAuditTrailReportModel : BaseReportModel<OrderAuditTrailReport>
{
    private static readonly object _lock = new();
    private static OrderAuditTrailReportModel _instance;

    ///<value>Property <c> Instance </c> represents instance of OrderAuditTrailReportModel.<value>
    public static OrderAuditTrailReportModel Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    _instance ??= new OrderAuditTrailReportModel();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Sets the report that ExportTo fills.
    /// </summary>
    public OrderAuditTrailReportModel()
    {
        Report = new OrderAuditTrailReport();
    }
}
