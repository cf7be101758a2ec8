using Client.Global.Extensions;
using Client.LibBO.StaticData;
using NLog;
using ReportExporter.Model;
using ReportExporter.Services;
using System;
using Client.Global.CustomCollections;
using ReportExporter.ReportViews;
using System.Linq;
using System.Threading.Tasks;
using Client.Providers.Utilities;
using Client.Providers;
using System.Dynamic;

namespace ReportExporter.ReportModels;

/// <summary>
/// Class to describe details of User MPID report model.
/// </summary>
public class UserMPIDReportModel
{
    /// <summary>
    /// Guards the lazy creation in Instance so concurrent first calls share one object.
    /// </summary>
    private static readonly object _lock = new();
    ///<value>Property <c> UserMPIDReportModel </c> represents instance of UserMPIDReportModel.<value>
    private static UserMPIDReportModel userMPIDReportModel;

    ///<value>Property <c> UserMPIDReport </c> represents object to User MPID report.<value>
    public static UserMPIDReport UserMPIDReport { get; protected set; }

    ///<value>Property <c> reportService </c> represents objcet to call report service method.<value>
    private ReportService reportService { get; set; }

    ///<value>Property <c> Instance </c> represents instance of UserMPIDReportModel factory.<value>
    public static UserMPIDReportModel Instance
    {
        get
        {
            if (userMPIDReportModel == null)
            {
                lock (_lock)
                {
                    // Checked again under the lock so two threads that both passed the outer check
                    // create only one instance.
                    if (userMPIDReportModel == null)
                    {
                        userMPIDReportModel = new UserMPIDReportModel();
                    }
                }
            }
            return userMPIDReportModel;
        }
    }

    ///<value>Property <c> _logger </c> represents objcet to report logger.<value>
    private readonly ILogger _logger = LogManager.GetLogger("ReportLogger");

    /// <summary>
    /// Create instance of UserMPIDReportModel.
    /// </summary>
    public UserMPIDReportModel()
    {
    }

    /// <summary>
    /// Method to export user MPID report into specific format.
    /// </summary>
    /// <param name="fileName">file name</param>
    /// <param name="exportType">Type of export file like excel, PDF etc</param>
    /// <param name="UserDetailsData">User details data</param>
    /// <param name="Firms">firms data</param>
    /// <param name="Booths">Booths data</param>
    /// <returns> Returns base64 format string for export file</returns>
    public virtual async Task<string> ExportToAsync(string fileName
        , string exportType
        , ReadOnlyKeyedObservableCollection<string, ExpandoObject> UserDetailsData
        , ReadOnlyKeyedObservableCollection<string, ExpandoObject> Firms
        , ReadOnlyKeyedObservableCollection<string, ExpandoObject> Booths)
    {
        // A fresh report and service on every call, so no rows from an earlier export carry over.
        var report = new UserMPIDReport();
        var service = new ReportService();
        UserMPIDReport = report;
        reportService = service;
        _logger.Info("{Class} : {Method}, Export start for file : {fileName}.", nameof(UserMPIDReportModel), nameof(ExportToAsync), fileName);
        // Stays empty when any input collection is null, so the caller gets "" in that case and
        // null only when an exception is caught.
        string fileUrl = "";
        try
        {
            if (UserDetailsData != null && Firms != null && Booths != null)
            {
                var useresData = UserDetailsData.ToConcrete<UserDetails>();
                var datafirms = Firms.ToConcrete<Firm>();
                var databooths = Booths.ToConcrete<Booth>();

                // Left joins keep every user: a missing booth or firm becomes a blank object,
                // leaving IMID unset. A user matching several booths or firms yields one row per
                // match.
                var data = from user in useresData
                           join booths in databooths on user.BoothID equals booths.BoothID into _boothdata
                           from boothdata in _boothdata.DefaultIfEmpty(new Booth())
                           join userfirm in datafirms on boothdata.FirmID equals userfirm.FirmID into userfrimdata
                           from userfirmdata in userfrimdata.DefaultIfEmpty(new Firm())
                           select new Model.UserMPIDModel()
                           {
                               // A null name part concatenates as empty, e.g. "Ann" and null give
                               // "Ann ". FirmName is filled from the booth name.
                               UserName = user.FirstName + " " + user.LastName,
                               FirmName = boothdata.BoothName,
                               IMID = userfirmdata.IMID
                           };

                // The query is deferred, so the joins run when the report reads this data during
                // export.
                report.DataSource = data;

                fileUrl = await service.ExportTo(exportType, fileName, report);

                if (fileUrl != null)
                    _logger.Info("{Class} : {Method}, Export complete for file : {fileName}.", nameof(UserMPIDReportModel), nameof(ExportToAsync), fileName);
            }

            return fileUrl;
        }
        catch (Exception ex)
        {
            // Callers get null here, which tells a failure apart from the "" returned for missing
            // input.
            _logger.Info("{Class} : {Method}, User MPID report failed.", nameof(UserMPIDReportModel), nameof(ExportToAsync));
            _logger.Error(ex, ex.Message);
            return null;
        }
    }
}
