/*
 * Holds the scalar L2 options that L2Settings keeps in currentData. NewItem supplies their
 * defaults: confirmation popup, border lines and open-orders checking off, orders shown on the
 * ladder with info at the top, and both arrow-key options on.
 */
using Client.UI.Data;
using Entity.Attributes;

namespace Client.UI.Settings
{
	[CurrentSettingsData]
	public partial struct L2SettingsData
	{
		public bool IsConfirmationMessageboxAllowed;
		public bool IsL2BorderLinesAllowed;
		public bool CheckOpenOrders;
		public bool IsUpDownArrowKeysAllowed;
		public bool IsLeftRightArrowKeysAllowed;
		public OrderDataLocation OrderDataLocation;
		public L2OrderInfoLocation L2OrderInfoLocation;
		internal static L2SettingsData NewItem()
		{
			return new L2SettingsData
			{
				IsConfirmationMessageboxAllowed = false,
				IsL2BorderLinesAllowed = false,
				CheckOpenOrders = false,
				OrderDataLocation = OrderDataLocation.Ladder,
				L2OrderInfoLocation = L2OrderInfoLocation.Top,
				IsLeftRightArrowKeysAllowed = true,
				IsUpDownArrowKeysAllowed = true
			};
		}
	}
}
