/*
 * Carries the state the add/edit hot key dialog reads when it becomes this object's child: edit
 * mode, the selected gesture and settings tab, and a window title that the child sets from edit
 * mode.
 */
using System.Collections.ObjectModel;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class AddHotKeysWindowViewModel : StateAwareViewModel, ISupportParentViewModel
    {
        public HotKeyGesture SelectedHotKeyGestures { get; set; }

        public ObservableCollection<HotKeyGesture> HotKeyGesturesList { get; set; }
        public SettingTabsViewModel SettingTabsViewModel { get; set; }
        public virtual string HotKeyWindowTitle { get; set; }
        public virtual bool IsEdit { get; set; }
        public virtual object ParentViewModel { get; set; }
    }
}
