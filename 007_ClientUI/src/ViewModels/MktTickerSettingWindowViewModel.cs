/*
 * Parent view model of the ticker settings dialog; the child reads MktTickerList and Command from
 * it when its ParentViewModel is set.
 */
using Client.Global.CustomCollections;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Bars;
using System.Windows.Input;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class MktTickerSettingWindowViewModel : StateAwareViewModel
    {
        public virtual ObservableKeyedCollection<string, BarButtonItem> MktTickerList { get; set; }
        public ICommand Command { get; set; }
    }
}
