/*
 * One report row, built by joining users with booths and firms.
 */
namespace ReportExporter.Model
{
    internal class UserMPIDModel
    {
        public string UserName { get; set; }
        /// <summary>
        /// Holds the booth name, not the firm name.
        /// </summary>
        public string FirmName { get; set; }
        public string IMID { get; set; }
    }
}
