using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Input;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Settings;


namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress generates a subclass of this POCO view model at runtime, so instances get that
    /// behavior only when created through its ViewModelSource, not with new.
    /// </summary>
    [POCOViewModel]
    public class HBSettingWindowModel : StateAwareViewModel, IOrderAwareViewModel,IHotButtonParams
    {
        /// <summary>
        /// This property is virtual so the generated subclass raises PropertyChanged when it is
        /// set. The non-virtual properties below raise no such notification.
        /// </summary>
        public virtual BindableOEMessage OrderInfo
        {
            get;
            set;
        }

        public virtual L2HBAlignment Alignment
        {
            get;
            set;
        }
        public ICommand BtnCommand { get; set; }
        public string BtnName { get; set; }
        public bool IsModify { get; set; } = false;
        public FlyoutViewModel FlyoutDataContext
        {
            get;
            set;
        }
        public string HBPxType{ get; set; }
        public HBSettings hBSettings{ get; set; }

        public bool IsFromLinkedL2{ get; set; } = false;
    }
}
