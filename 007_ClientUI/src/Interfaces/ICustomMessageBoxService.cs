using DevExpress.Mvvm;

namespace Client.UI.Interfaces
{
    /// <summary>
    /// The message box service of the UI's view models and managers.
    /// </summary>
    public interface ICustomMessageBoxService : IMessageBoxService
    {
        MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon);
    }
}
