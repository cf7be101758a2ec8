/*
 * Subscribes to the option chain for one symbol and keeps the month tabs, expiry-day tabs and
 * strike grid in step with it. It also has helpers that fetch quotes and prepare order tickets.
 * GetOptionMktData resets the bound collections and builds three reactive pipelines over the
 * provider's chain cache, held together in GridDataSubscription so that disposing it ends them as
 * one. The first pipeline drives the wait indicator, status and month tabs. The second fills day
 * tabs for the months that CurrentTabFilter lets through, and the third fills DataSourceFull with
 * strikes for the chosen days and calls SetTabData in batches. CreateTicketData and DetachTicket
 * prepare and hand off order tickets.
 */
using Client.Communication;
using Client.Global.Utilities;
using Client.MktLibBO.BusinessObjects;
using Client.Providers;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Extensions;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Utilities;
using Client.UI.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using static Client.UI.Extensions.ObservableExtensions;

namespace Client.UI.ViewModels
{
    public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, IDisposable, ISupportTicketPopulate
    {
        /// <summary>
        /// Every pipeline groups chain rows by Expiry and sorts the groups with _comparer. Month
        /// tabs are keyed by the expiry formatted as yyyy-MM, so all expiries in one calendar month
        /// share a single tab.
        /// </summary>
        private void GetOptionMktData(string symbol)
        {
            _logger.Info("{Class} : {Method}, OptionMarketWatch - Subscribing for {symbol}.", nameof(OptionsMarketWatchViewModel), nameof(GetOptionMktData), symbol);

            // Show wait cursor
            IsWaitIndicatorVisible = true;

            // Status goes to Subscribed here, then to Succeed on the first change set, or to
            // Failed if the first pipeline errors.
            UpdateStatus(DataRequestStatus.Subscribed, symbol);

            // Clearing all five collections first keeps tabs and rows from a previous symbol from
            // mixing with the new chain.
            TabItems.Clear();
            DayTabItems.Clear();
            DataSource.Clear();
            DataSourceFull.Clear();
            DataSourceComplete.Clear();

            // Rx disposes the parts in the order they were added. The first part pushes reject-all
            // filters so the filtered groups drop out, and the last part pushes freshly built
            // filters so the subjects hold live predicates again. In the grid pipeline, each
            // strike's sort key is its distance from GetMarketPrice(): a price of 101.25 and a
            // strike of 100 give 1.25. Keys are recomputed whenever StrikePriceRangeFilter emits.
            GridDataSubscription = new System.Reactive.Disposables.CompositeDisposable(
                System.Reactive.Disposables.Disposable.Create(() =>
                {
                    CurrentTabFilter?.OnNext((item) => false);
                    CurrentDayTabFilter?.OnNext((item) => false);
                }),

                Helper.GetOptionChainDataFromProvider<IObservableCache<OptionChainData, string>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted)
                             .Connect()
                             .Do(x =>
                             {
                                 // Only the first change set passes this check, because the flag
                                 // is cleared inside it; later updates skip it.
                                 if (IsWaitIndicatorVisible)
                                 {
                                     IsWaitIndicatorVisible = false;
                                     ShowTabAndGrid = true;

                                     UpdateStatus(DataRequestStatus.Succeed, symbol);
                                 }
                             })
                             .Group(item => item.Expiry)
                             .Sort(_comparer, SortOptimisations.None, 100)
                             .Do(x =>
                             {
                                 // Rebuilt from all current expiries on every change set.
                                 DataSourceComplete.Clear();
                                 // Flattens every row of every expiry group into one list, in
                                 // group sort order.
                                 DataSourceComplete.AddRange(x.SortedItems.SelectMany(y => y.Value.Cache.Items));

                                 // Raised after the list is fully rebuilt, so listeners see all
                                 // current rows.
                                 OnDataSourceCompleteLoaded?.Invoke(this, EventArgs.Empty);

                                 //For Custom Filter Flyout
                                 AvblExpiryMonths = x.Select(y => y.Key.ToString("yyyy-MM-dd")).ToList();
                                 var expiryMonths = new ObservableCollection<Data.ExpiryMonthYear>();

                                 // Builds one entry per yyyy-MM month, taking the first expiry in
                                 // that month. A March expiry gives a MonthYear in yyyy-MM form
                                 // and a HeaderText like Mar'yy. Months already in TabItems are
                                 // left out.
                                 expiryMonths.Add(x.SortedItems.Select(y => new Data.ExpiryMonthYear()
                                 {
                                     HeaderText = y.Key.ToString("MMM\\\'yy"),
                                     MonthYear = y.Key.ToString("yyyy-MM")
                                 }).GroupBy(z => z.MonthYear).Select(item => item.FirstOrDefault())
                                   .Where(m => !TabItems.Contains(m.MonthYear)));

                                 // Holds the months not already shown as tabs; months shown as
                                 // tabs are removed from it below and months dropped by the range
                                 // filter are put back, so it holds only the hidden months.
                                 HideAvblExpiryMonths = expiryMonths;
                             })
                             .DistinctValues(x => x.Key.ToString("yyyy-MM"))
                             .Sort(_dateComparer, SortOptimisations.None, 100)
                             .Do(_ =>
                             {
                                 // Called on each change set of the distinct, sorted month keys,
                                 // before they reach MonthRangeFilter.
                                 OnExpiryRangeChanged();
                             })
                             .Filter(MonthRangeFilter)
                             .ObserveOnDispatcher()
                             .OnItemAdded(item =>
                             {
                                 // Adds one tab per month key that passes the range filter.
                                 // TabItems is indexed by that same key below.
                                 TabItems.Add(new ExpiryCalendarInfo(item));

                                 // A pending SelectedMonthYear is applied once its tab arrives and
                                 // then cleared, so it selects only once.
                                 if (!string.IsNullOrEmpty(SelectedMonthYear) && SelectedMonthYear == item)
                                 {
                                     SelectedTabIndex = TabItems.IndexOf(TabItems[item]);
                                     SelectedMonthYear = null;
                                 }

                                 // The month is now a tab, so its hidden entry is removed, matched
                                 // on both header text and month key.
                                 HideAvblExpiryMonths.Remove(HideAvblExpiryMonths.FirstOrDefault(x => x.HeaderText == TabItems[item].HeaderText && x.MonthYear == item));
                             })
                             .OnItemRemoved(item =>
                             {
                                 // A month dropped by the range filter goes back to the hidden
                                 // list. The Contains check skips keys that have no tab.
                                 if (TabItems != null && TabItems.Count > 0 && TabItems.Contains(item))
                                 {
                                     var expiryMonth = new Data.ExpiryMonthYear()
                                     {
                                         HeaderText = TabItems[item].HeaderText,
                                         MonthYear = item
                                     };
                                     HideAvblExpiryMonths?.Add(expiryMonth);

                                     // Rebuilds the hidden list in date order by parsing each
                                     // yyyy-MM key as a date, so the flyout lists months
                                     // chronologically.
                                     var sortedExpiryMonths = new ObservableCollection<Data.ExpiryMonthYear>();
                                     sortedExpiryMonths.Add(HideAvblExpiryMonths.OrderBy(p => Convert.ToDateTime(p.MonthYear)));
                                     HideAvblExpiryMonths = sortedExpiryMonths;

                                     // Removed last, because the HeaderText above is read through
                                     // TabItems[item].
                                     TabItems.Remove(item);
                                 }
                             })
                             .Subscribe(_ => { }, ex =>
                             {
                                 // An error ends only this pipeline. The day-tab and grid
                                 // pipelines have their own empty error handlers.
                                 IsWaitIndicatorVisible = false;
                                 ShowTabAndGrid = false;

                                 UpdateStatus(DataRequestStatus.Failed, symbol);

                                 _logger.Warn("{Class} : {Method}, Symbol subscription failed with message: {message}.", nameof(OptionsMarketWatchViewModel), nameof(GetOptionMktData), ex.Message);
                             }),

                Helper.GetOptionChainDataFromProvider<IObservableCache<OptionChainData, string>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted)
                            .Connect()
                            .Group(item => item.Expiry)
                            .Sort(_comparer, SortOptimisations.None, 100)
                            .Filter(CurrentTabFilter)
                            .ObserveOnDispatcher()
                            .OnItemAdded(item =>
                            {
                                // Day tabs are keyed by the full yyyy-MM-dd expiry, which the
                                // removal handler below uses to find the same tab.
                                var expiry = new ExpiryCalendarInfo(item.Key.ToString("yyyy-MM-dd"));
                                // Sets the expiry type from the market holiday list before the tab
                                // is added.
                                ExpiryTypeHelper.SetExpiryTypes(expiry, _marketHolidaysList);
                                DayTabItems.Add(expiry);
                            })
                            .OnItemRemoved(item => DayTabItems.Remove(item.Key.ToString("yyyy-MM-dd")))
                            .Subscribe(_ => { }, _ => { }),

                Helper.GetOptionChainDataFromProvider<IObservableCache<OptionChainData, string>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted)
                            .Connect()
                            .Group(item => item.Expiry)
                            .Sort(_comparer, SortOptimisations.None, 100)
                            .Filter(CurrentDayTabFilter)
                            .Transform(expiryGrp => new
                            {
                                ExpiryDate = expiryGrp.Key,

                                Cache = expiryGrp.Cache.Connect()
                                                       .Transform(x => (DiffSort: Math.Abs((decimal)GetMarketPrice() - x.StrikePrice), Data: x),
                                                                  StrikePriceRangeFilter.Select(_ => Unit.Default))
                                                       .Sort(_marketValueComparer, SortOptimisations.None, 100)
                                                       .Transform(x => x.Item2)
                                                       .IgnoreSameReferenceUpdate()
                                                       .AsObservableCache()
                            })
                            .MergeManyAndRemoveOnDispose(x => x.Cache)
                            .ObserveOnDispatcher()
                            .Bind(DataSourceFull)
                            .Batch(TimeSpan.FromMilliseconds(500))
                            .ObserveOnDispatcher()
                            .Do(_ => SetTabData())
                            .Subscribe(_ => { }, _ => { }),

                System.Reactive.Disposables.Disposable.Create(() =>
                {
                    // New predicates are built from the current selection rather than reused,
                    // replacing the reject-all ones pushed when disposal began.
                    CurrentTabFilter.OnNext(CurrentTabBuildFilter());
                    CurrentDayTabFilter.OnNext(CurrentDayTabBuildFilter());
                })
            );
        }
        /// <summary>
        /// Returns null when symbolData is null or when both Symbol and OSISymbol are empty. One
        /// non-empty identifier is enough to query the provider.
        /// </summary>
        public L1QuoteData GetMarketDataObject(OptionSymbolData symbolData, List<string> marketDataAgreements)
        {
            if (symbolData == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(symbolData.Symbol) || !string.IsNullOrEmpty(symbolData.OSISymbol))
            {
                return Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(symbolData.Symbol, symbolData.OSISymbol, marketDataAgreements);
            }

            return null;
        }
        /// <summary>
        /// Returns true only for an OptionMktData row that is not at-the-money, with TicketSymbol
        /// set and a side of PUT/P or CALL/C in any letter case. On true, _objOptionSymbolData
        /// refers to that side's symbol data with SideOpenClose set. On false, the field keeps its
        /// previous value.
        /// </summary>
        private bool CreateTicketData(object data, string putOrCall, string sideOpenClose)
        {
            var mktData = data as OptionMktData;
            if (mktData == null || string.IsNullOrEmpty(TicketSymbol) || mktData.OptionChainData.IsATM)
                return false;

            if (putOrCall.ToUpper() == "PUT" || putOrCall.ToUpper() == "P")
                _objOptionSymbolData = mktData.OptionChainData.PutSymbolData;
            else if (putOrCall.ToUpper() == "CALL" || putOrCall.ToUpper() == "C")
                _objOptionSymbolData = mktData.OptionChainData.CallSymbolData;
            else
                return false;

            _objOptionSymbolData.SideOpenClose = sideOpenClose;
            return true;
        }

        /// <summary>
        /// The DevExpress generator turns this method into a command property. It builds the order
        /// from the quick-entry view model and passes the order's two parts, then the equity leg
        /// and the stock-leg, pack-price, advanced-options and custom-mode flags, in that order, to
        /// the detach action.
        /// </summary>
        [GenerateCommand]
        private void DetachTicket()
        {
            var data = ComplexOrderQuickEntryViewModel.SetUpOrder();
            ActionManager.Instance.PerformAction(new CommandInfo
            {
                Command = "DetachOptionOrComplexTicketWindow",
                Args = new object[] { data.Item1, data.Item2, ComplexOrderQuickEntryViewModel.EquityLeg, ComplexOrderQuickEntryViewModel.IsStockLegChecked, ComplexOrderQuickEntryViewModel.IsPackPriceLocked, ComplexOrderQuickEntryViewModel.IsShowAdvancedOptions, ComplexOrderQuickEntryViewModel.IsCustomModeLocked }
            });
        }
    }
}
