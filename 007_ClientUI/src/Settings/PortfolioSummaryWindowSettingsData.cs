/*
 * Defines the portfolio summary window's settings fields and their defaults: confirmation popup
 * on, two double-click commands, and a price-trend indicator.
 */
using Client.Global.Helper;
using Client.UI.Data;
using Entity.Attributes;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct PortfolioSummaryWindowSettingsData
    {
        public bool IsConfirmationMessageBoxAllowed;
        public string CommandForEquityDblClick;
        public string CommandForOptionDblClick;
        public string PriceTrendIndicator;

        public static PortfolioSummaryWindowSettingsData NewItem()
        {
            // The trend indicator is stored as text; the enum member's ToString gives "Both".
            return new PortfolioSummaryWindowSettingsData { IsConfirmationMessageBoxAllowed = true, CommandForEquityDblClick = "PopulateQOE", CommandForOptionDblClick = "OpenOptionQOE", PriceTrendIndicator = PriceTrendIndicators.Both.ToString()};
        }
    }
}
