/*
 * Settings tab for the portfolio summary that stores its parent SettingTabsViewModel as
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
    public class PortfolioSummarySettingsTabViewModel : ISupportParentViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual object ParentViewModel { get; set; }
        public virtual SettingTabsViewModel SettingsTab { get; set; }

        public PortfolioSummarySettingsTabViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading PortfolioSummary Settings Tab.", nameof(PortfolioSummarySettingsTabViewModel), nameof(PortfolioSummarySettingsTabViewModel));
        }

        /// <summary>
        /// The type test also rejects null, so a cleared parent leaves the previous SettingsTab in
        /// place.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel is SettingTabsViewModel)
            {
                this.SettingsTab = (SettingTabsViewModel)ParentViewModel;
            }
        }
    }
}
