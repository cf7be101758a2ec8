/*
 * Renders a DevExpress report and writes it to disk as XLSX, PDF or CSV, returning the output path
 * or null on failure. Both ExportTo overloads store the report in a property, build the document,
 * and then call ExportToReport. The four-argument overload also wires the printing system's
 * progress to a progress model and records errors on it. Neither method awaits anything, so each
 * runs synchronously and returns an already completed task.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using NLog;
using System.ComponentModel;
using System.Threading.Tasks;


namespace ReportExporter.Services
{
    class ReportService
    {
        private readonly ILogger _logger = LogManager.GetLogger("ReportLogger");

        private Model.ReportProgressBarModel ProgressBarModel { get; set; }

        private XtraReport Report { get; set; }

        /// <summary>
        /// This overload is reached only when a progress model argument is passed. A three-argument
        /// call binds to the overload below because that one needs no optional parameter.
        /// </summary>
        public async Task<string> ExportTo(string fileType, string fileName, XtraReport report, Model.ReportProgressBarModel reportProgressBarModel = null)
        {

            ProgressBarModel = reportProgressBarModel;
            Report = report;
            try
            {
                Report.CreateDocument();
                // The handler is subscribed after CreateDocument, so the model tracks the export
                // step only. The handler dereferences ProgressBarModel, which is why the
                // subscription is guarded by the null check.
                if (ProgressBarModel != null) Report.PrintingSystem.ProgressReflector.PositionChanged += new System.EventHandler(ProgressReflector_PositionChanged);

                ExportToReport(fileType, fileName, report);
                return fileName;
            }
            catch (System.Exception ex)
            {
                if (ProgressBarModel != null)
                {
                    // Callers watching the model see the message and the error flag, in addition
                    // to the null return.
                    ProgressBarModel.ErrorMsg = ex.Message;
                    ProgressBarModel.IsFileError = true;
                }
                _logger.Info("{Class} : {Method}, Failed exporting file : {fileName}.",
                                    "ReportService",
                                    "ExportTo",
                                    fileName);
                _logger.Error(ex, ex.Message);
                return null;
            }
        }

        public async Task<string> ExportTo(string fileType, string fileName, XtraReport report)
        {
            _logger.Info("{Class} : {Method}, Export start for file : {fileName}.",
                                    "ReportService",
                                    "ExportTo",
                                    fileName);
            Report = report;
            try
            {
                Report.CreateDocument();
                ExportToReport(fileType, fileName, report);
                return fileName;
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "pdf" or any other unlisted value falls to
        /// default, writes no file, and ExportTo still returns fileName. The exports read the
        /// Report property, which ExportTo has just set to the same object as report.
        /// </summary>
        private void ExportToReport(string fileType, string fileName, XtraReport report)
        {
            switch (fileType)
            {
                case "XLSX":
                    Report.ExportToXlsx(fileName);
                    break;
                case "PDF":
                    Report.ExportToPdf(fileName);
                    break;
                case "CSV":
                    Report.ExportToCsv(fileName);
                    break;
                default:
                    break;
            }

        }


        private void SmtpClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }

        private void ProgressReflector_PositionChanged(object sender, System.EventArgs e)
        {
            // Position is taken by casting the sender, so this handler only works when attached to
            // a ProgressReflector. Only exactly 100 hides the bar, so a value of 99.5 keeps it
            // shown.
            ProgressBarModel.ProgressValue = System.Convert.ToDouble((sender as ProgressReflector).Position);
            if (ProgressBarModel.ProgressValue == 100)
            {
                ProgressBarModel.ShowProgressbar = false;
            }
        }
 
    }
}
