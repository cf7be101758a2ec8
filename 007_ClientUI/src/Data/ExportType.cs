namespace Client.UI.Data
{
    /// <summary>
    /// Export file formats; XLSX is zero and so is the default, followed by CSV, XLS and PDF.
    /// </summary>
    public enum ExportType
    {
        XLSX = 0,
        CSV,
        XLS,
        PDF,
    }
}
