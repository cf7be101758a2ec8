using System;
using System.Dynamic;
using System.Threading.Tasks;
using Client.Global.CustomCollections;
using Client.LibBO.Transactional;
using ReportExporter.Model;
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
    /// A fresh report on every call, so no rows from an earlier export carry over.
    /// </summary>
    public override Task<string> ExportTo(string fileName, string exportType, QueryRequest query, QueryRequest unSubQuery, ReportProgressBarModel reportProgressBarModel, ReadOnlyKeyedObservableCollection<string, ExpandoObject> Destinations, TimeSpan timeout)
    {
        Report = new ComplexAuditTrailReport();
        return base.ExportTo(fileName, exportType, query, unSubQuery, reportProgressBarModel, Destinations, timeout);
    }
}
