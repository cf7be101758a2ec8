using DevExpress.Mvvm;

namespace Client.UI.Interfaces
{
    /// <summary>
    /// The message box service of the UI's view models; they call the ShowMessage extensions on it.
    /// </summary>
    public interface ICustomMessageBoxService : IMessageBoxService
    {
    }
}
