using System.Windows.Input;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm;

namespace Client.UI.CustomEvents
{
    /// <summary>
    /// Command behind the application shortcuts. The parameter is the shortcut's display text,
    /// e.g. "Open Level-II Window"; without its spaces it is the action's command name.
    /// </summary>
    public class AppShortCutCommand
    {
        public ICommand AppHotKeyCommand { get; } = new DelegateCommand<string>(displayString =>
        {
            if (!string.IsNullOrEmpty(displayString))
                ActionManager.Instance.PerformAction(new CommandInfo { Command = displayString.Replace(" ", "") });
        });
    }
}
