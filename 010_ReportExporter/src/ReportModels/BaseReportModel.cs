/*
 * Exports the shared static Report to a file. It takes the first batch of audit-trail rows from a
 * streamable data provider and fills each row's destination description from a keyed destinations
 * collection. The rows become the report's data source, and ReportService performs the export. An
 * empty result or a timeout still exports, leaving Report.DataSource as it was. After a successful
 * fetch or a timeout, the provider subscription named by a second query is released. Report is
 * static, so all models of the same T share it, and it must be set before ExportTo is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReportExporter.Services;
using DevExpress.XtraReports.UI;
using NLog;
using Client.LibBO.Transactional;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.Providers;
using Client.Providers.Interfaces;
using System.Dynamic;
using ReportExporter.Model;
using System.Reactive;
using DynamicData;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace ReportExporter.ReportModels
{
    public class BaseReportModel<T> where T : XtraReport
    {
        private ReportService reportService { get; set; }

        private readonly ILogger _logger = LogManager.GetLogger("ReportLogger");
        /// <summary>
        /// Static per closed generic type, so BaseReportModel&lt;A&gt; and BaseReportModel&lt;B&gt;
        /// each hold their own report, while all instances of one type share it.
        /// </summary>
        public static T Report { get; set; }
        private ReportProgressBarModel ProgressBarModel { get; set; }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbDestinations;

        private static readonly object _lock = new object();
        public BaseReportModel()
        {
        }
        public virtual async Task<string> ExportTo(string fileName, string exportType, QueryRequest query, QueryRequest unSubQuery, ReportProgressBarModel reportProgressBarModel, ReadOnlyKeyedObservableCollection<string, ExpandoObject> Destinations, TimeSpan timeout)
        {
            // An empty string marks missing input. Null is kept for the general failure path
            // further down, so callers can tell the two apart.
            if (Report == null || string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(exportType) || query == null)
            {
                return "";
            }

            if (Destinations == null)
            {
                _logger.Warn("{Class} : {Method}, Required parameter is missing for ExportTo feature.", nameof(BaseReportModel<T>), nameof(ExportTo));
                return "";
            }

            reportService = new ReportService();
            CmbDestinations = Destinations;
            _logger.Info("{Class} : {Method}, Query : {Query}.", nameof(BaseReportModel<T>), nameof(ExportTo), query.QueryObject.Query);
            _logger.Info("{Class} : {Method}, Export start for file : {fileName}.", nameof(BaseReportModel<T>), nameof(ExportTo), fileName);
            string returnStatus = "";
            try
            {
                var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(query.Provider);
                if (provider != null)
                {
                    // Connect yields change sets. FirstOrDefaultAsync keeps only the first set, so
                    // later updates are ignored, and Timeout raises TimeoutException if that first
                    // set does not arrive within timeout.
                    var result = await provider.GetData<IObservableCache<AuditTrail, string>>(query.QueryObject).Connect().FirstOrDefaultAsync().Timeout(timeout);
                    if (result != null && result.Count > 0)
                    {
                        var temp = new List<AuditTrail>();

                        foreach (var item in result)
                        {
                            var val = item.Current.Destination;
                            // The description is looked up only for a non-empty destination that
                            // is a key in CmbDestinations. A row whose destination is absent keeps
                            // its current DestinationDesc but is still added to the data source.
                            if (val != null && !string.IsNullOrEmpty(val) && CmbDestinations.Contains(val))
                            {
                                item.Current.DestinationDesc = CmbDestinations[item.Current.Destination].GetValueOrDefault<string>("Name", null);
                            }
                            temp.Add(item.Current);
                        }
                        Report.DataSource = temp;
                        returnStatus = await reportService.ExportTo(exportType, fileName, Report, reportProgressBarModel);

                        if (returnStatus != null)
                        {
                            _logger.Info("{Class} : {Method}, Export successfully completed for file : {fileName}.", nameof(BaseReportModel<T>), nameof(ExportTo), fileName);
                        }
                    }
                    else
                    {
                        _logger.Info("{Class} : {Method}, No Data found for query {query}",nameof(BaseReportModel<T>),nameof(ExportTo),query.QueryObject.Query);
                        // This path does not assign the data source, so the export uses whatever
                        // rows Report held from its last assignment.
                        returnStatus = await reportService.ExportTo(exportType, fileName, Report, reportProgressBarModel);
                    }

                    UnSubscribe(unSubQuery);
                }
            }
            catch (TimeoutException)
            {
                _logger.Error("{Class} : {Method},No Data found for query {Query} and got timedout", nameof(BaseReportModel<T>), nameof(ExportTo), query.QueryObject.Query);
                // A timeout is treated like an empty result: the export still runs and the
                // subscription is released.
                returnStatus = await reportService.ExportTo(exportType, fileName, Report, reportProgressBarModel);

                UnSubscribe(unSubQuery);
            }
            catch (Exception ex)
            {
                _logger.Error("{Class} : {Method}, Query fail : {Query}.", nameof(BaseReportModel<T>), nameof(ExportTo), query.QueryObject.Query);
                _logger.Error(ex, ex.Message);
                // Unlike the timeout path, this path does not call UnSubscribe.
                return null;
            }

            return returnStatus;
        }

        /// <summary>
        /// Resolves the provider named in the request and releases its subscription. If no provider
        /// is registered under that name, nothing happens.
        /// </summary>
        private void UnSubscribe(QueryRequest data)
        {
            var query = data;
            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(query.Provider);
            if (provider != null)
                provider.UnSubscribe(query.QueryObject);
        }
    }
}
