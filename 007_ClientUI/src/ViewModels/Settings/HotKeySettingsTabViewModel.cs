/*
 * Settings tab for global hotkey shortcuts that holds its parent SettingTabsViewModel as
 * SettingsTab, so bindings can reach the shared settings tab. Its constructor only logs that the
 * tab is loading.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Client.Global.Extensions;
using Client.UI.Managers;
using NLog;

namespace Client.UI.ViewModels.SettingTabs
{
    [POCOViewModel]
    public class HotKeySettingsTabViewModel : ISupportParentViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual object ParentViewModel { get; set; }
        public virtual SettingTabsViewModel SettingsTab { get; set; }

        public HotKeySettingsTabViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Global Shortcuts Hot keys Settings Tab.", nameof(HotKeySettingsTabViewModel), nameof(HotKeySettingsTabViewModel));
        }

        /// <summary>
        /// Runs after ParentViewModel is set; a parent of any other type, or null, leaves
        /// SettingsTab unchanged.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null && ParentViewModel is SettingTabsViewModel)
            {
                this.SettingsTab = (SettingTabsViewModel)ParentViewModel;
            }
        }
    }
}
