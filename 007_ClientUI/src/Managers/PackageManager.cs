/*
 * Decides whether a client window may open and whether a named permission on it is enabled or
 * visible, using the package in StaticData.Instance.Package with
 * StaticData.Instance.TraderPermissions as a fallback. GetWindowPackage maps a window key to its
 * WindowPackage, and every other check starts from that lookup.
 * CheckIsWindowAllowedOrNotAndRegister also counts open windows per key in a static dictionary,
 * and WindowClosing lowers that count. Each successful registration therefore needs a matching
 * WindowClosing call before the limit frees a slot.
 */
using System.Collections.Generic;
using NLog;
using AutoMapper;
using Client.Global;
using Client.Providers;
using Client.UI.Data;
using Client.UI.ViewModels;
using Client.UI.Services;
using Client.Communication;
using System.Windows;
using Client.LibBO.Transactional;
using System.Text.Json;
using Client.UI.Managers;
using Client.LibBO;

namespace Client.UI.Managers
{
    public partial class OrderManager
    {
    }
    public class PackageManager
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");


        #region "Fields"

        /// <summary>
        /// Backing field for Instance, created on first access under _lock; the second null check
        /// inside the lock keeps two racing threads from each creating an instance.
        /// </summary>
        private static PackageManager packagemanager;
        private static readonly object _lock = new object();
        public static PackageManager Instance
        {
            get
            {
                if (packagemanager == null)
                {
                    lock (_lock)
                    {
                        if (packagemanager == null)
                        {
                            packagemanager = new PackageManager();
                        }
                    }
                }
                return packagemanager;
            }
        }
        /// <summary>
        /// Number of currently registered windows per window key. It is static, so separate
        /// instances made through the public constructor share the same counts.
        /// </summary>
        private static Dictionary<string, int> windowCount = new Dictionary<string, int>();
        private static CustomMessageBoxService messageBoxService = new CustomMessageBoxService();
        #endregion
        #region "Constructor"
        public PackageManager()
        {
        }
        #endregion

        #region "Packages"
        /// <summary>
        /// Results in order: no package entry means allowed and not counted; IsWindowAllowed false
        /// means denied; a limit of 0 means unlimited and not counted; otherwise the window is
        /// counted against the limit. Example with a limit of 2: the first call adds the key with
        /// 1, the second raises it to 2, and the third returns false. After one WindowClosing the
        /// count is 1, so the next call is allowed again.
        /// </summary>
        public bool CheckIsWindowAllowedOrNotAndRegister(string WindowKey)
        {
            var PackageConfiguration = GetWindowPackage(WindowKey);
            if (PackageConfiguration == null)
            {
                return true;
            }
            if (!PackageConfiguration.IsWindowAllowed)
            {
                return false;
            }
            var numberOfWindowsAllowed = PackageConfiguration.NumberOfWindowsAllowed;
            // A limit of zero is read as no limit. The key is never added to windowCount, so
            // WindowClosing later has nothing to decrement for it.
            if (numberOfWindowsAllowed == 0)
            {
                return true;
            }
            if (!windowCount.ContainsKey(WindowKey)) {
                windowCount.Add(WindowKey, 1);
                return true;
            }else if(windowCount[WindowKey] < numberOfWindowsAllowed) {
                windowCount[WindowKey] = windowCount[WindowKey] + 1;
                return true;
            }else {
                return false;
            }

        }
        /// <summary>
        /// Several window keys share the permission set of one package entry: quick entry uses the
        /// ticket window's permissions, and both complex ticket keys use ComplexTicketWindow. Keys
        /// not listed here always allow order creation.
        /// </summary>
        public bool IsOrderCreationAllowedForWindow(string windowKey)
        {
            switch (windowKey)
            {
                case "QuickEntryWindow":
                case "TicketWindow":
                    // Goes through the singleton rather than this instance; both read the same
                    // static StaticData, so the result is the same.
                    return Instance.WindowPermissionIsEnable("TicketWindow", "IsOrderCreationAllowed");
                case "OptionTicketWindow":
                    return Instance.WindowPermissionIsEnable("OptionTicketWindow", "IsOrderCreationAllowed");
                case "ComplexOrderTicketWindow":
                case "ComplexTicketWindow":
                    return Instance.WindowPermissionIsEnable("ComplexTicketWindow", "IsOrderCreationAllowed");
                default:
                    return true;
            }
        }
        /// <summary>
        /// Unlike the registering variant, this only reads the package and never touches
        /// windowCount; a missing package entry counts as allowed.
        /// </summary>
        public bool CheckIsWindowAllowed(string windowKey)
        {
            var PackageConfiguration = GetWindowPackage(windowKey);
            return PackageConfiguration == null || PackageConfiguration.IsWindowAllowed;
        }
        /// <summary>
        /// Returns null when no package is loaded or the key is not listed. Keys are matched as
        /// exact, case-sensitive strings. Two ticker keys map to MarketTickerWindow, and two
        /// complex ticket keys map to ComplexTicketWindow.
        /// </summary>
        public WindowPackage? GetWindowPackage(string windowKey)
        {
            if(StaticData.Instance.Package == null)
            {
                return null;
            }
            switch (windowKey)
            {
                case "BlotterWindow":
                    return StaticData.Instance.Package.BlottersWindow;
                case "MktWatchWindow":
                    return StaticData.Instance.Package.MarketWatchWindow;
                case "PositionScreen":
                    return StaticData.Instance.Package.PositionWindow;
                case "OptionPositionWindow":
                    return StaticData.Instance.Package.OptionPositionWindow;
                case "ChartWindow":
                    return StaticData.Instance.Package.ChartsWindow;
                case "StockLocateWindow":
                    return StaticData.Instance.Package.LocateWindow;
                case "ServerClockWindow":
                    return StaticData.Instance.Package.ClockWindow;
                case "FilteredRecordsWindow":
                    return StaticData.Instance.Package.AdminWindow;
                case "TnSWindow":
                    return StaticData.Instance.Package.TimeSeriesWindow;
                case "mktTickerBorderlessWindow":
                    return StaticData.Instance.Package.MarketTickerWindow;
                case "TicketWindow":
                    return StaticData.Instance.Package.TicketWindow;
                case "OptionTicketWindow":
                    return StaticData.Instance.Package.OptionTicketWindow;
                case "LevelIIWindow":
                    return StaticData.Instance.Package.LevelIIWindow;
                case "ExchangeAgreementWindow":
                    return StaticData.Instance.Package.ExchangeAgreementWindow;
                case "FeeAndCommissionWindow":
                    return StaticData.Instance.Package.FeeAndCommissionWindow;
                case "PositionAuditTrailWindow":
                    return StaticData.Instance.Package.PositionAuditTrailWindow;
                case "ChatWindow":
                    return StaticData.Instance.Package.ChatWindow;
                case "MarketTickerWindow":
                    return StaticData.Instance.Package.MarketTickerWindow;
                case "BuyingPowerWindow":
                    return StaticData.Instance.Package.BuyingPowerWindow;
                case "UnknownAccountBlotterWindow":
                    return StaticData.Instance.Package.UnknownAccountBlottersWindow;
                case "BlotterOptionTradeWindow":
                    return StaticData.Instance.Package.BlotterOptionTradeWindow;
                case "ComplexOrderTicketWindow":
                case "ComplexTicketWindow":
                    return StaticData.Instance.Package.ComplexTicketWindow;
                case "OptionsMarketWatchWindow":
                    return StaticData.Instance.Package.OptionsMarketWatchWindow;
                case "PortfolioSummaryWindow":
                    return StaticData.Instance.Package.PortfolioSummaryWindow;
                case "HistoricalOrdersWindow":
                    return StaticData.Instance.Package.HistoricalOrdersWindow;
                default:
                    return null;
            }
        }
        /// <summary>
        /// The first window permission whose name matches exactly decides the result. If none
        /// matches, or the window has no permission list, the trader-wide permission decides.
        /// </summary>
        public bool WindowPermissionIsEnable(string WindowKey, string PermissionName)
        {
            var PackageConfiguration = GetWindowPackage(WindowKey);
            if (PackageConfiguration != null)
            {
                var permissions = PackageConfiguration.WindowPermissions;
                if (permissions != null)
                {
                    foreach (Permission perm in permissions)
                    {
                        if (perm.Name == PermissionName)
                        {
                            return perm.IsEnable;
                        }
                    }
                    return CheckTraderPermissionIsEnable(PermissionName);
                }
                else
                {
                    return CheckTraderPermissionIsEnable(PermissionName);
                }
            }
            else
            {
                // This branch runs only when GetWindowPackage returned null, so
                // CheckIsWindowAllowed is true and the trader permission alone decides the result.
                return (CheckIsWindowAllowed(WindowKey) && CheckTraderPermissionIsEnable(PermissionName));
            }
        }

        /// <summary>
        /// Follows the same lookup order as WindowPermissionIsEnable, except that a window with no
        /// package entry is always reported as not visible rather than falling back to trader
        /// permissions.
        /// </summary>
        public bool WindowPermissionIsVisible(string WindowKey, string PermissionName)
        {
            var PackageConfiguration = GetWindowPackage(WindowKey);
            if (PackageConfiguration != null)
            {
                var permissions = PackageConfiguration.WindowPermissions;
                if (permissions != null)
                {
                    foreach (Permission perm in permissions)
                    {
                        if (perm.Name == PermissionName)
                        {
                            return perm.IsVisible;
                        }
                    }
                    return CheckTraderPermissionIsVisible(PermissionName);
                }
                else
                {
                    return CheckTraderPermissionIsVisible(PermissionName);
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the IsVisible of the first trader permission whose name matches. Missing trader
        /// permissions or no match both give false.
        /// </summary>
        private bool CheckTraderPermissionIsVisible(string PermissionName)
        {
            var permissions = StaticData.Instance.TraderPermissions;
            if (permissions == null)
            {
                return false;
            }
            foreach (Permission perm in permissions)
            {
                if (perm.Name == PermissionName)
                {
                    return perm.IsVisible;
                }
            }
            return false;
        }

        /// <summary>
        /// Enable-flag counterpart of CheckTraderPermissionIsVisible; missing trader permissions or
        /// no matching name both give false.
        /// </summary>
        private bool CheckTraderPermissionIsEnable(string PermissionName)
        {

            var permissions = StaticData.Instance.TraderPermissions;
            if (permissions == null)
            {
                return false;
            }
            foreach (Permission perm in permissions)
            {
                if (perm.Name  == PermissionName)
                {
                    return perm.IsEnable;
                }
            }
            return false;
        }
        /// <summary>
        /// Gives back a slot taken by CheckIsWindowAllowedOrNotAndRegister. Keys that were never
        /// counted, such as those with no package entry or a zero limit, are left unchanged.
        /// </summary>
        public void WindowClosing(string windowKey)
        {
            if (windowCount.ContainsKey(windowKey))
            {
                windowCount[windowKey] = windowCount[windowKey] - 1;
            }
        }
        #endregion
    }

}
