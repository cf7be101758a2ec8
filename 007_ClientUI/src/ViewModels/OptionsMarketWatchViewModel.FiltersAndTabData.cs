/*
 * Resets the option chain's sort and expiry and strike filters to their saved defaults, then
 * rebuilds the rows shown for the current tab. Those rows place puts and calls around an
 * at-the-money marker row whose strike CheckAtm picks through _nearAtmContract. Several builders
 * return predicates that narrow expiry groups by month tab, day tab and expiry range. Each builder
 * checks some view state when it is called, but the predicates it returns read TabItems,
 * SelectedTabIndex, DayTabItems, SelectedDayTabIndex, AvblExpiryMonths and ExpiryRange only when
 * they are invoked. Smaller helpers set status text, apply sorting, reset ticket state and find a
 * market price.
 */
using System;
using System.Linq;
using Client.Global.CustomCollections;
using Client.Global.Enums;
using Client.UI.Data;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Client.UI.Managers;
using NLog;
using Newtonsoft.Json;
using Client.UI.Interfaces;
using Client.UI.Services;
using DynamicData;
using DynamicData.Binding;
using Client.Global;
using ComplexTicketWindow = Client.UI.ComplexOrderTicketWindow;


namespace Client.UI.ViewModels
{
    public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, IDisposable, ISupportTicketPopulate
    {
        #region Clear Settings/ResetToDefaultCommand

        /// <summary>
        /// _clearInProgress stops a re-entrant call, for example when a property setter below
        /// triggers Clear again. The sort reset always runs, but the early returns skip the range
        /// reset and SetTabData. The finally block clears the flag on every exit path, including
        /// those returns.
        /// </summary>
        [GenerateCommand]
        public void Clear()
        {
            if (_clearInProgress) return;
            try
            {
                _clearInProgress = true;

                #region Sorting

                // An empty DefaultSortCriteria falls back to the current SortCriteria, so the sort
                // is never set to an empty value.
                CmbSortCriteria = string.IsNullOrEmpty(OptMwSettings.DefaultSortCriteria) ? OptMwSettings.SortCriteria : OptMwSettings.DefaultSortCriteria;
                // Any criteria other than StrikePxDesc, including an unrecognised one, gives
                // ascending strike order.
                IsStrikePxAsc = CmbSortCriteria != Constants.StrikePxDesc;

                #endregion

                #region
                // Both defaults are "select all" and both ranges are already null, so there is
                // nothing to reset.
                if (OptMwSettings.DefaultSelectAllExpiry && !ExpiryRange.HasValue && OptMwSettings.DefaultSelectAllStrikePx && !StrikePriceRange.HasValue)
                    return;
                // Both ranges already equal their numeric defaults and neither default is "select
                // all", so the rows stay as they are.
                if (ExpiryRange == OptMwSettings.DefaultExpiryRange && StrikePriceRange == OptMwSettings.DefaultStrikePxRange && !OptMwSettings.DefaultSelectAllExpiry && !OptMwSettings.DefaultSelectAllStrikePx)
                {
                    return;
                }

                #endregion

                #region Expiry Range
                // A null ExpiryRange means no expiry limit. The filter builders treat null and
                // values of zero or less the same way.
                if (OptMwSettings.DefaultSelectAllExpiry)
                    ExpiryRange = null;
                else
                    ExpiryRange = OptMwSettings.DefaultExpiryRange;
                #endregion

                #region Strike Px Range
                if (OptMwSettings.DefaultSelectAllStrikePx)
                    StrikePriceRange = null;
                else
                    StrikePriceRange = OptMwSettings.DefaultStrikePxRange;
                #endregion

                // Rows are rebuilt only when data is loaded, which avoids building an at-the-money
                // placeholder from an empty source.
                if (DataSource != null && DataSource.Count > 0) SetTabData();
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed reset can leave some filters changed and
                // others not.
                _logger.Error(ex.Message);
            }
            finally
            {
                _clearInProgress = false;
            }

        }
        #endregion

        #region Custom Group Display Text
        /// <summary>
        /// Only groups in the Expiry column get a new caption. A value that does not parse as a
        /// date keeps the grid's default text. "yyy" prints at least three year digits, so
        /// four-digit years print in full.
        /// </summary>
        [GenerateCommand]
        private void CustomGroupDisplayText(CustomGroupDisplayTextEventArgs e)
        {
            if ((e as CellValueEventArgs)?.Column?.Name == "Expiry")
            {
                //process only group by Expiry
                if (DateTime.TryParse((e as CellValueEventArgs)?.Value.ToString(), out var date))
                {
                    e.DisplayText = date.ToString("dd MMM yyy");
                }
            }
        }
        #endregion

        #region PutOrCall shortcut key

        /// <summary>
        /// Both branches commit the pending edit. When FocusedIndex is negative, focus also steps
        /// back one cell.
        /// </summary>
        [GenerateCommand]
        public void PutOrCallShortcutKeyPressed(TableViewCommands tableViewCommands)
        {
            if (FocusedIndex >= 0)
                tableViewCommands.EndEditFocusedRow.Execute(null);
            else
            {
                tableViewCommands.EndEditFocusedRow.Execute(null);
                tableViewCommands.MovePrevCell.Execute(null);
            }
        }

        #endregion

        #region Month Selector Popup Commanding

        [GenerateCommand]
        public void ShowMonthSelectorPopup()
        {
            // The same command opens and closes the popup.
            IsPopupOpen = !IsPopupOpen;
        }

        [GenerateCommand]
        public void CloseMonthSelectorPopUp()
        {
            IsPopupOpen = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// If the package does not allow the requested ticket window, the other ticket type is
        /// returned. GetHashCode on an enum yields its underlying integer. The fallback type is not
        /// itself checked.
        /// </summary>
        private int SetSelectedTicketTabIndex(int tabIndex)
        {
            if (tabIndex == (int)ENOptionTicketPackageType.OPST && !PackageManager.Instance.CheckIsWindowAllowed(nameof(ComplexTicketWindow)))
            {
                return (int)ENOptionTicketPackageType.OPT.GetHashCode();
            }
            if (tabIndex == (int)ENOptionTicketPackageType.OPT && !PackageManager.Instance.CheckIsWindowAllowed(nameof(OptionTicketWindow)))
            {
                return (int)ENOptionTicketPackageType.OPST.GetHashCode();
            }
            return tabIndex;
        }

        /// <summary>
        /// Two layouts are built. With an ATM contract found, the list holds strikes below it from
        /// nearest down, then the ATM row, then strikes at or above it. For example, with strikes
        /// 90..110 in steps of 5, ATM 100 and range 2, the result is 95, 90, ATM, 100, 105. Take
        /// keeps the first matches in the incoming order, so the upper side holds the nearest
        /// strikes only if orderedList ascends by strike.
        /// </summary>
        private IEnumerable<OptionMktData> ConfigureTabData(IReadOnlyCollection<OptionChainData> orderedList)
        {
            var list = new List<OptionMktData>();

            // With no range set, Take is effectively unlimited.
            var strikePxRange = StrikePriceRange ?? int.MaxValue;

            // Cleared so that a value left over from an earlier build cannot survive when CheckAtm
            // finds nothing.
            _nearAtmContract = null;

            CheckAtm(orderedList);

            if (_nearAtmContract == null)
            {
                // This placeholder has strike 0, so every non-negative strike passes the filter
                // below. The ATM row then goes first.
                _nearAtmContract = new OptionChainData
                {
                    IsATM = true,
                    StrikePrice = 0,
                    Expiry = DateTime.MinValue
                };

                var atmTicket = new OptionChainData
                {
                    IsATM = true,
                    StrikePrice = _nearAtmContract.StrikePrice,
                    Expiry = _nearAtmContract.Expiry
                };

                foreach (var item in orderedList.Where(item => item.StrikePrice >= _nearAtmContract.StrikePrice).Take(strikePxRange))
                {
                    var mktDataItem = new OptionMktData(item, GetMarketDataObject(item.PutSymbolData, StaticData.Instance.MarketDataAggrementsAccepted), GetMarketDataObject(item.CallSymbolData, StaticData.Instance.MarketDataAggrementsAccepted));
                    // Every row stores the ATM strike, presumably so that cells can be compared
                    // against it.
                    mktDataItem.OptionChainData.AtTheMoney = _nearAtmContract.StrikePrice;
                    list.Add(mktDataItem);
                }

                if (list.Any())
                {
                    // The placeholder ATM row takes the expiry of the first data row, or keeps
                    // DateTime.MinValue when there are none.
                    atmTicket.Expiry = list.First().OptionChainData.Expiry;
                }

                // The ATM marker row carries no put or call market data.
                var atmMktData = new OptionMktData(atmTicket, null, null);
                list.Insert(0, atmMktData);
                // The inserted marker row is remembered so that it can be located later.
                _currentAtmContract = atmMktData;
            }
            else
            {
                foreach (var item in orderedList.Where(item => item.StrikePrice < _nearAtmContract.StrikePrice).OrderByDescending(item => item.StrikePrice).Take(strikePxRange))
                {
                    var mktDataItem = new OptionMktData(item, GetMarketDataObject(item.PutSymbolData, StaticData.Instance.MarketDataAggrementsAccepted), GetMarketDataObject(item.CallSymbolData, StaticData.Instance.MarketDataAggrementsAccepted));
                    mktDataItem.OptionChainData.AtTheMoney = _nearAtmContract.StrikePrice;
                    list.Add(mktDataItem);
                }

                {
                    var atmTicket = new OptionChainData
                    {
                        IsATM = true,
                        StrikePrice = _nearAtmContract.StrikePrice,
                        Expiry = _nearAtmContract.Expiry
                    };

                    var atmMktData = new OptionMktData(atmTicket, null, null);
                    list.Add(atmMktData);

                    foreach (var item in orderedList.Where(item => item.StrikePrice >= _nearAtmContract.StrikePrice).Take(strikePxRange))
                    {
                        var mktDataItem = new OptionMktData(item, GetMarketDataObject(item.PutSymbolData, StaticData.Instance.MarketDataAggrementsAccepted), GetMarketDataObject(item.CallSymbolData, StaticData.Instance.MarketDataAggrementsAccepted));
                        mktDataItem.OptionChainData.AtTheMoney = _nearAtmContract.StrikePrice;
                        list.Add(mktDataItem);
                    }

                    _currentAtmContract = atmMktData;
                }
            }

            return list;
        }
        /// <summary>
        /// Builds a new list of Clone() results, so changes to the returned items do not touch
        /// those in oldList.
        /// </summary>
        private IEnumerable<OptionMktData> CloneOptionMktDataList(IEnumerable<OptionMktData> oldList)
        {
            var newList = new List<OptionMktData>();
            oldList.ForEach((item) => newList.Add(item.Clone()));
            return newList;
        }
        /// <summary>
        /// The count is twice StrikePriceRange, because ConfigureTabData takes up to that many
        /// strikes on each side of the ATM row. For example, a range of 5 gives 10.
        /// </summary>
        private VirtualRequest RangeBuildFilter()
        {
            if (!StrikePriceRange.HasValue)
                return new VirtualRequest(0, int.MaxValue);
            return new VirtualRequest(0, StrikePriceRange.Value * 2);
        }
        /// <summary>
        /// Views without month tabs reject every month. With no positive ExpiryRange, every month
        /// passes. Otherwise a month passes if it is a substring of one of the first ExpiryRange
        /// available expiry entries.
        /// </summary>
        private Func<string, bool> MonthBuildFilter()
        {
            if (OptionsChainViewType != OptionsChainViewType.TabsMonthsAndCollapsibleExpiryView &&
                OptionsChainViewType != OptionsChainViewType.TabsMonthsAndExpiryView)
                return _ => false;
            if (!ExpiryRange.HasValue || ExpiryRange <= 0)
                return _ => true;
            return x => AvblExpiryMonths != null && AvblExpiryMonths.Take((int)ExpiryRange)
                                                                    .Any(s => s.Contains(x));
        }
        /// <summary>
        /// In the expiry-tab view, a group's date in yyyy-MM-dd form must be among the first
        /// ExpiryRange entries. A null or non-positive ExpiryRange accepts all groups, and a null
        /// AvblExpiryMonths rejects all of them.
        /// </summary>
        private Func<IGroup<OptionChainData, string, DateTime>, bool> CurrentTabBuildFilter()
        {
            if (OptionsChainViewType == OptionsChainViewType.TabsExpiryView)
            {
                return x =>
                {
                    if (AvblExpiryMonths != null)
                    {
                        if (ExpiryRange > 0) return AvblExpiryMonths.Take((int)ExpiryRange).Contains(x.Key.ToString("yyyy-MM-dd"));
                        return true;
                    }
                    return false;
                };

            }
            
            // Any other view type gets a filter that hides every group.
            if (OptionsChainViewType != OptionsChainViewType.TabsMonthsAndCollapsibleExpiryView &&
                OptionsChainViewType != OptionsChainViewType.TabsMonthsAndExpiryView &&
                OptionsChainViewType != OptionsChainViewType.TabsExpiryView)
                return _ => false;
            // Empty tabs or no selected tab hide everything. If TabItems is null when the filter
            // is built, the predicate checks it again each time it runs.
            if (TabItems != null)
            {
                if (TabItems.Count <= 0 || SelectedTabIndex < 0)
                    return _ => false;
            }
            return x =>
            {
                if (TabItems == null || AvblExpiryMonths == null) return false;
                // The selected month tab is read on each call, so the same predicate follows tab
                // changes. The group date must match its yyyy-MM key before the range check is
                // applied.
                var monthTab = TabItems[SelectedTabIndex].Key;
                if (x.Key.ToString("yyyy-MM") != monthTab) return false;
                if (!ExpiryRange.HasValue || ExpiryRange <= 0) return true;
                if (AvblExpiryMonths != null) return AvblExpiryMonths.Take((int)ExpiryRange).Contains(x.Key.ToString("yyyy-MM-dd"));
                return false;
            };
        }
        /// <summary>
        /// The checks run in order. In the collapsible month view with tabs, the filter matches the
        /// month and then the expiry range. In the months-and-expiry view, only the range applies.
        /// In the expiry-tab view, the group must be exactly the selected day. Any other case falls
        /// through to the day-tab checks below.
        /// </summary>
        private Func<IGroup<OptionChainData, string, DateTime>, bool> CurrentDayTabBuildFilter()
        {
            if (TabItems is { Count: > 0 } && SelectedDayTabIndex > -1 && (OptionsChainViewType == OptionsChainViewType.TabsMonthsAndCollapsibleExpiryView))
            {
                return x =>
                {
                    var monthTab = TabItems[SelectedTabIndex].Key;
                    if (x.Key.ToString("yyyy-MM") != monthTab) return false;
                    if (!ExpiryRange.HasValue || ExpiryRange <= 0) return true;
                    if (AvblExpiryMonths != null) return AvblExpiryMonths.Take((int)ExpiryRange).Contains(x.Key.ToString("yyyy-MM-dd"));
                    return false;
                };
            }
            if (OptionsChainViewType == OptionsChainViewType.TabsMonthsAndExpiryView)
            {
                if (!ExpiryRange.HasValue || ExpiryRange <= 0)
                    return _ => true;
                return x => AvblExpiryMonths != null && AvblExpiryMonths.Take((int)ExpiryRange).Contains(x.Key.ToString("yyyy-MM-dd"));
            }

            if (DayTabItems is { Count: > 0 } && SelectedDayTabIndex > -1 && (OptionsChainViewType == OptionsChainViewType.TabsExpiryView))
            {
                return x => x.Key.ToString("yyyy-MM-dd") == DayTabItems[SelectedDayTabIndex].Key;
            }

            // Empty day tabs or no selected day hide everything. A null DayTabItems is checked
            // again inside the predicate.
            if (DayTabItems != null)
            {
                if (DayTabItems.Count <= 0 || SelectedDayTabIndex < 0)
                    return _ => false;
            }
            return x =>
            {
                if (DayTabItems == null) return false;
                var expiryTab = DayTabItems[SelectedDayTabIndex].Key;
                return x.Key.ToString("yyyy-MM-dd") == expiryTab;
            };
        }
        #endregion

        #region Status Updation

        /// <summary>
        /// The status is always stored. A status other than the four handled here leaves the
        /// previous StatusContent unchanged.
        /// </summary>
        private void UpdateStatus(DataRequestStatus status, string symbol)
        {
            DataAvailabilityStatus = status;
            if (DataAvailabilityStatus == DataRequestStatus.Subscribed)
            {
                StatusContent = $"Checking Data for {symbol}";
            }
            else if (DataAvailabilityStatus == DataRequestStatus.Succeed)
            {
                StatusContent = $"Data Received for {symbol}";
            }
            else if (DataAvailabilityStatus == DataRequestStatus.Failed)
            {
                StatusContent = $"Data is not available for {symbol}";
            }
            else if (DataAvailabilityStatus == DataRequestStatus.UnSubscribed)
            {
                StatusContent = "";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sorting is skipped while persisted state is loading. A null TableViewServices means no
        /// sorting is applied.
        /// </summary>
        public void ApplySorting()
        {
            if (_loadingFromPersistence)
                return;
            TableViewServices?.GridSorting(SortInfo);
        }

        #endregion

        #region ISupportTicketPopulate

        /// <summary>
        /// Clears the pending ticket populate request so that no stale option symbol is reused.
        /// </summary>
        public void ResetForTicketPopulate()
        {
            TicketOperation = ENTicketOperations.None;
            _objOptionSymbolData = null;
            IsPopulateTicket = false;
        }
        #endregion

        #region Helper

        /// <summary>
        /// Strikes are sorted ascending, and the aggregate keeps x on ties, so the lower strike
        /// wins. For example, with a price of 102.5 and strikes 100 and 105, both are 2.5 away and
        /// 100 is returned. A price that is not positive returns null.
        /// </summary>
        private OptionChainData FindNearestToMarketContract(IReadOnlyCollection<OptionChainData> marketData)
        {
            if (marketData.Count < 1) return null;
            var mktPrice = GetMarketPrice();
            if (mktPrice > 0)
                return marketData.OrderBy((x) => x.StrikePrice).Aggregate((x, y) => Math.Abs(x.StrikePrice - (decimal)mktPrice) <= Math.Abs(y.StrikePrice - (decimal)mktPrice) ? x : y);
            return null;
        }
        /// <summary>
        /// Passes the acceptance flag for market data agreements along with the symbol to get an L1
        /// quote.
        /// </summary>
        private L1QuoteData RegisterSymbol(string symbol)
        {
            return Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
        }
        /// <summary>
        /// Only the first quote is used. Its price falls back from DisplayLast to Close to Open,
        /// and 0 means no usable price, which FindNearestToMarketContract treats as no ATM.
        /// </summary>
        private double GetMarketPrice()
        {
            if (QuotesData == null) return 0;
            var data = QuotesData.FirstOrDefault();
            if (data == null) return 0;
            if (data.DisplayLast > 0)
                return data.DisplayLast;
            if (data.Close > 0)
                return data.Close;
            if (data.Open > 0)
                return data.Open;
            return 0;
        }
        #endregion
    }
}
