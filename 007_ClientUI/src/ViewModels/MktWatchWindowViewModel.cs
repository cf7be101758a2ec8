/*
 * Backs the market watch host window: it sets its Name and exposes the application's shortcut
 * bindings, fetched once from HotkeyManager when it is constructed.
 */
using Client.UI.Interfaces;
using Client.UI.Managers;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Input;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class MktWatchWindowViewModel : StateAwareViewModel
    {
        // Public properties. 
        public virtual InputBindingCollection MyInputBindings { get; set; }

        public MktWatchWindowViewModel()
        {
            Name = nameof(MktWatchWindowViewModel);
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }
    }
}
