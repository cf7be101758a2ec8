/*
 * Defines the plain data struct behind the options market watch settings, together with its
 * NewItem defaults. It covers click behaviour, sorting, the expiry and strike price ranges and
 * grouping, trend indicator display, strike price filtering, and how volatility and the Greeks are
 * formatted. SortCriteria carries IgnoreUpdates, and NewItem starts it equal to
 * DefaultSortCriteria.
 */
using Entity.Attributes;
using System.ComponentModel.DataAnnotations;
using Client.UI.Data;
using Client.Global.Helper;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct OptionsMarketWatchSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;
        public string CommandForSingleClick;
        /// <summary>
        /// Marked IgnoreUpdates, unlike every other field here, so whatever reads that attribute
        /// treats this field differently from its neighbours.
        /// </summary>
        [IgnoreUpdates]public string SortCriteria;
        public int DefaultExpiryRange;
        public bool DefaultSelectAllExpiry;
        public bool DefaultSelectAllStrikePx;
        public bool DefaultGroupByMonth;
        public bool DefaultGroupByExpiry;
        public int DefaultStrikePxRange;
        public string DefaultSortCriteria;
        public string PriceTrendIndicator;
        public bool ShowStrikePrice;
        public bool ShowStrikePxMultipleOfHalfOnly;
        public bool IsPercentageImpliedVolatility;
        public bool IsPercentageDelta;
        public string VolGreekFormat;

        /// <summary>
        /// SortCriteria and DefaultSortCriteria both start as "Strike Px Asc", and both the expiry
        /// range and the strike price range start at 5. VolGreekFormat "n2" is a .NET standard
        /// numeric format, so in en-US 1234.5 formats as "1,234.50".
        /// </summary>
        public static OptionsMarketWatchSettingsData NewItem()
        {
            return new OptionsMarketWatchSettingsData
            {
                IsConfirmationMessageboxAllowed = true,
                CommandForSingleClick = "AddLegToComplex",
                SortCriteria = "Strike Px Asc",
                DefaultSelectAllExpiry = false,
                DefaultSelectAllStrikePx = false,
                DefaultGroupByMonth = true,
                DefaultGroupByExpiry = true,
                DefaultExpiryRange = 5,
                DefaultStrikePxRange = 5,
                ShowStrikePrice = true,
                DefaultSortCriteria = "Strike Px Asc",
                PriceTrendIndicator = PriceTrendIndicators.Both.ToString(),
                ShowStrikePxMultipleOfHalfOnly = false,
                IsPercentageImpliedVolatility =true,
                IsPercentageDelta =true,
                VolGreekFormat = "n2"
            };
        }
    }
}
