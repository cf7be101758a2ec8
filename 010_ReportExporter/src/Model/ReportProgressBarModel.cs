using DevExpress.Mvvm;

namespace ReportExporter.Model;

/// <summary>
/// Class to describe details of Report progress bar model.
/// </summary>
public class ReportProgressBarModel : BindableBase
{
    ///<value>Property <c>ShowProgressbar</c> represents status of progress .<value>
    public bool ShowProgressbar
    {
        // BindableBase keeps each value under the calling property's name and raises
        // PropertyChanged only when the value differs, so the bound progress bar updates on real
        // changes.
        get => GetValue<bool>();
        set => SetValue(value);
    }

    /// <value>Property <c>ProgressValue</c> represents value of progress.<value>
    public double ProgressValue
    {
        get => GetValue<double>();
        set => SetValue(value);
    }

    ///<value>Property <c>IsFileError</c> represents status of export to file .<value>
    public bool IsFileError
    {
        get => GetValue<bool>();
        set => SetValue(value);
    }

    ///<value>Property <c>ErrorMsg</c> represents error message for export to file.<value>
    public string ErrorMsg
    {
        get => GetValue<string>();
        set => SetValue(value);
    }
}
