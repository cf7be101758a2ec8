/*
 * Declares a window view model that adds no members to StateAwareViewModel; its behavior is
 * entirely inherited.
 */
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Dynamic;
using System.Reactive.Linq;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class FeeAndCommissionWindowViewModel : StateAwareViewModel
    {
    }


}
