/*
 * Gives the buying power window the application-wide keyboard shortcuts, on top of what it
 * inherits from StateAwareViewModel.
 */
using Client.UI.Managers;
using System.Windows.Input;


namespace Client.UI.ViewModels
{
    public class BuyingPowerWindowViewModel : StateAwareViewModel
    {
        public virtual InputBindingCollection MyInputBindings { get; set; }

        public BuyingPowerWindowViewModel()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }
    }
}
