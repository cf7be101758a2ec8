using System;
using System.Dynamic;
using System.Threading.Tasks;
using Client.Global.CustomCollections;
using Client.LibBO.Transactional;
using ReportExporter.Model;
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
    /// A fresh report on every call, so no rows from an earlier export carry over.
    /// </summary>
    public override Task<string> ExportTo(string fileName, string exportType, QueryRequest query, QueryRequest unSubQuery, ReportProgressBarModel reportProgressBarModel, ReadOnlyKeyedObservableCollection<string, ExpandoObject> Destinations, TimeSpan timeout)
    {
        Report = new OrderAuditTrailReport();
        return base.ExportTo(fileName, exportType, query, unSubQuery, reportProgressBarModel, Destinations, timeout);
    }
}
