using Client.Global.Helper;
using Client.UI.Data;
using Entity.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct GeneralSettingsData
    {
        //1. Order Duplication Alert Checkbox and Condition Textbox
        //2. Default Sub Portfolio
        //3. Percentage and Cents Away
        //4. Max Shares
        //5. Error Message Checkbox
        //6. Share Bid Settings in Margin Settings window
        //7. Favorite List Information - Porftolio summary window grid
        public bool AllowDuplicateOrder;

        /// <summary>
        /// The percentage, cents and share limits apply only when their matching Allow flag is set;
        /// all three flags default to false.
        /// </summary>
        public decimal PercentageAway;

        public decimal CentsAway;

        public long MaxShares;

        public bool IsErrorMsg;

        public bool AllowPercentageAway;

        public bool AllowCentsAway;

        public bool AllowMaxShares;

        public bool AllowLongSalesBypassLocateReq;
        public string TimeZone;

        public string PriceTrendIndicator;

        public bool MoveAllWindowsAtOnce;



        /// <summary>
        /// Defaults: duplicates allowed, 5 percent, 1000 cents, 2000 shares, Local time zone, and
        /// the trend indicator as the name of PriceTrendIndicators.Both.
        /// </summary>
        public static GeneralSettingsData NewItem()
        {
            return new GeneralSettingsData
            {
                AllowDuplicateOrder = true,
                PercentageAway = 5,
                CentsAway = 1000,
                MaxShares = 2000,
                IsErrorMsg = false,
                AllowPercentageAway = false,
                AllowCentsAway = false,
                AllowMaxShares = false,
                TimeZone = "Local",
                AllowLongSalesBypassLocateReq = false,
                PriceTrendIndicator = PriceTrendIndicators.Both.ToString(),
                MoveAllWindowsAtOnce = false
            };

        }
    }
}
