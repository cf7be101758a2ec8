/*
 * Scalar market-watch settings with their defaults: confirmation popup on, double-click command
 * "PopulateQOE", and the price trend indicator stored as the enum name of
 * PriceTrendIndicators.Both.
 */
using Client.UI.Data;
using Entity.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct MarketWatchSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;
        /// <summary>
        /// Stored as a plain string name rather than a delegate or enum.
        /// </summary>
        public string CommandForDblClick;
        public string PriceTrendIndicator;
        public static MarketWatchSettingsData NewItem()
        {
            return new MarketWatchSettingsData
            {
                IsConfirmationMessageboxAllowed = true,
                CommandForDblClick = "PopulateQOE",
                PriceTrendIndicator = PriceTrendIndicators.Both.ToString()
            };
        }
    }
}
