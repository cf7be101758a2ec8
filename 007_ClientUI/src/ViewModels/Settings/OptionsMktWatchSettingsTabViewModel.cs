/*
 * Settings tab for the options market watch that keeps its parent SettingTabsViewModel as
 * SettingsTab, giving bindings access to the shared settings tab. Its constructor only logs that
 * the tab is loading.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Client.Global.Extensions;
using Client.UI.Managers;
using NLog;

namespace Client.UI.ViewModels.SettingTabs
{
    [POCOViewModel]
    public class OptionsMktWatchSettingsTabViewModel : ISupportParentViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual object ParentViewModel { get; set; }
        public virtual SettingTabsViewModel SettingsTab { get; set; }

        public OptionsMktWatchSettingsTabViewModel() 
        {
            _logger.Info("{Class} : {Method}, Loading Options Market Watch Settings Tab.", nameof(OptionsMktWatchSettingsTabViewModel), nameof(OptionsMktWatchSettingsTabViewModel));
        }

        /// <summary>
        /// Invoked after ParentViewModel changes; SettingsTab is updated only when the new parent
        /// is a SettingTabsViewModel.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if(ParentViewModel != null && ParentViewModel is SettingTabsViewModel) 
            {
                this.SettingsTab = (SettingTabsViewModel)ParentViewModel;
            }
        }
    }
}
