/*
 * Holds the L2 window's plain setting values in a struct, with NewItem supplying the defaults.
 */
using Entity.Attributes;
using Client.UI.Data;

namespace Client.UI.Settings 
{
    [CurrentSettingsData]
    public struct L2SettingsData
    {
        public L2OrderInfoLocation L2OrderInfoLocation;

        public bool IsConfirmationMessageboxAllowed;
        public bool IsL2BorderLinesAllowed;

        public OrderDataLocation OrderDataLocation;

        public bool CheckOpenOrders;

        public bool IsUpDownArrowKeysAllowed;

        public bool IsLeftRightArrowKeysAllowed;
        /// <summary>
        /// default(L2SettingsData) leaves every flag false and both locations at their zero enum
        /// value, so the real defaults come from here. Confirmation, border lines and open-order
        /// checks start on, both arrow-key options start off, and both locations start at Top.
        /// </summary>
        public static L2SettingsData NewItem()
        {
            return new L2SettingsData
            {
                L2OrderInfoLocation = L2OrderInfoLocation.Top,
                IsConfirmationMessageboxAllowed = true,
                IsUpDownArrowKeysAllowed = false,
                IsLeftRightArrowKeysAllowed = false,
                IsL2BorderLinesAllowed = true,
                OrderDataLocation = OrderDataLocation.Top,
                CheckOpenOrders = true
            };
        }
    }
}
