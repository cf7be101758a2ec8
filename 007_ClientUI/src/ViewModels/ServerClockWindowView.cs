/*
 * Gives the server clock window a state-aware view model with no members of its own.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using NLog;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class ServerClockWindowView : StateAwareViewModel
    {
        public ServerClockWindowView()
        {
        }
    }
}
