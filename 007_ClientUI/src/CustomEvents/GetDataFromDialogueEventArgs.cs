using System.Collections.ObjectModel;
using Client.UI.Data;

namespace Client.UI.CustomEvents
{
    /// <summary>
    /// The answer of the confirmation popup and its account rows.
    /// </summary>
    public class GetDataFromDialogueEventArgs : EventArgs
    {
        public GetDataFromDialogueEventArgs(bool dialogResult, ObservableCollection<AccountConfirmation> confirmations)
        {
            DialogResult = dialogResult;
            Confirmations = confirmations;
        }

        public bool DialogResult { get; }
        public ObservableCollection<AccountConfirmation> Confirmations { get; }
    }
}
