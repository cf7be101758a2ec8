/*
 * Holds the ranking category and market selections that RankingViewModel reads, builds the window
 * title from their names, and saves and restores both selections as part of the window state.
 * Defaults come from static data in the constructor. Restoring looks each saved "Value" up in the
 * static category and exchange collections, and keeps the current selection when the saved value
 * is empty or unknown.
 */
using System.Windows.Input;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Dynamic;
using Client.Global.Extensions;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class RankingWindowViewModel : StateAwareViewModel
    {
        public RankingWindowViewModel()
        {
            Name = "RankingWindowViewModel";
            // Set default selection from static vars
            RankingCategory = StaticData.Instance.DefaultMarketTopPerformanceCategory;
            RankingMarket = StaticData.Instance.DefaultMarketTopPerformanceExchange;
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }
        public virtual ExpandoObject RankingCategory { get; set; }
        public virtual ExpandoObject RankingMarket { get; set; }
        public virtual string WindowTitle { get; set; } = baseTitle;
        private const string baseTitle = "Top Performing Stocks";
        public virtual InputBindingCollection MyInputBindings { get; set; }

        /// <summary>
        /// Uses the "Name" entries, so category X and market Y give "Top Performing Stocks -
        /// Category: X, Market: Y"; if either selection is null, only the base title is shown.
        /// </summary>
        public void OnRankingCategoryChanged()
        {
            if (RankingCategory == null || RankingMarket == null)
            {
                WindowTitle = baseTitle;
                return;
            }

            string category = RankingCategory.GetValueOrDefault<string>("Name");
            string market = RankingMarket.GetValueOrDefault<string>("Name");
            WindowTitle = $"{baseTitle}" + " - " + $"Category: {category}, Market: {market}";
        }
        /// <summary>
        /// Repeats the category handler because the title includes both selections, and either one
        /// can change.
        /// </summary>
        public void OnRankingMarketChanged()
        {
            if (RankingCategory == null || RankingMarket == null)
            {
                WindowTitle = baseTitle;
                return;
            }
            string category = RankingCategory.GetValueOrDefault<string>("Name");
            string market = RankingMarket.GetValueOrDefault<string>("Name");
            WindowTitle = $"{baseTitle}" + " - " + $"Category: {category}, Market: {market}";
        }
        /// <summary>
        /// Stores the whole selection objects, whose "Value" entries SetState later reads back.
        /// </summary>
        public override ExpandoObject GetState()
        {
            ExpandoObject state = base.GetState();
            state.AddOrUpdate("RankingCategory", RankingCategory);
            state.AddOrUpdate("RankingMarket", RankingMarket);
            return state;
        }
        public override void SetState(ExpandoObject state)
        {
            // A missing "Value" entry reads as an empty string, which the checks below treat as
            // nothing to restore.
            string categoryValue = state.GetValueOrDefault<ExpandoObject>("RankingCategory").GetValueOrDefault<string>("Value", "");
            string marketValue = state.GetValueOrDefault<ExpandoObject>("RankingMarket").GetValueOrDefault<string>("Value", "");
            // Only values still present in the static collection are restored; the selection is
            // taken from that collection, not from the saved object.
            if (!string.IsNullOrEmpty(categoryValue) && StaticData.Instance.MarketTopPerformanceCategories.Contains(categoryValue))
            {
                RankingCategory = StaticData.Instance.MarketTopPerformanceCategories[categoryValue];
            }
            if (!string.IsNullOrEmpty(marketValue) && StaticData.Instance.MarketTopPerformanceExchanges.Contains(marketValue))
            {
                RankingMarket = StaticData.Instance.MarketTopPerformanceExchanges[marketValue];
            }
            base.SetState(state);
        }
    }
}
