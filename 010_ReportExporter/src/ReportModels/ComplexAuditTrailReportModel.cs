using ReportExporter.ReportViews;

namespace ReportExporter.ReportModels;

/// <summary>
/// Exports the option and complex order audit trail through BaseReportModel into ComplexAuditTrailReport.
/// </summary>
public class ComplexAuditTrailReportModel : BaseReportModel<ComplexAuditTrailReport>
{
    private static readonly object _lock = new();
    private static ComplexAuditTrailReportModel _instance;

    ///<value>Property <c> Instance </c> represents instance of ComplexAuditTrailReportModel.<value>
    public static ComplexAuditTrailReportModel Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    _instance ??= new ComplexAuditTrailReportModel();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Sets the report that ExportTo fills.
    /// </summary>
    public ComplexAuditTrailReportModel()
    {
        Report = new ComplexAuditTrailReport();
    }
}
