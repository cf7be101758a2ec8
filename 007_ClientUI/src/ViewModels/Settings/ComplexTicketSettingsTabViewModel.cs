/*
 * Settings tab for complex tickets that keeps a typed reference to its parent SettingTabsViewModel
 * as SettingsTab, for bindings that need the shared settings tab. Its constructor only logs that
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
    public class ComplexTicketSettingsTabViewModel : ISupportParentViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual object ParentViewModel { get; set; }
        public virtual SettingTabsViewModel SettingsTab { get; set; }

        public ComplexTicketSettingsTabViewModel() 
        {
            _logger.Info("{Class} : {Method}, Loading Options Market Watch Settings Tab.", nameof(ComplexTicketSettingsTabViewModel), nameof(ComplexTicketSettingsTabViewModel));
        }

        /// <summary>
        /// Runs after ParentViewModel changes, by the DevExpress POCO naming convention; any other
        /// parent type leaves SettingsTab as it was.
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
