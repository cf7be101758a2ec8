/*
 * Default chart settings: NewItem sets both the order flag and the position flag from the package
 * manager's check for "FilteredRecordsWindow".
 */
using Client.Global.Helper;
using Client.UI.Managers;
using Entity.Attributes;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct ChartSettingsData
    {
        public bool IsOrderAllowed;
        public bool IsPositionAllowed;

        public static ChartSettingsData NewItem()
        {
            return new ChartSettingsData
            {
                IsOrderAllowed = PackageManager.Instance.CheckIsWindowAllowed("FilteredRecordsWindow"),
                IsPositionAllowed = PackageManager.Instance.CheckIsWindowAllowed("FilteredRecordsWindow")
            };
        }
    }
  
}
