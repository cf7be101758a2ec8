/*
 * Builds multi-leg option strategy orders from the row selected in the options chain grid, and
 * decides which strategies the UI enables for that row. When the selection changes,
 * OnSelectedItemChanged counts neighbouring strikes and asks the strategy builders whether enough
 * legs exist, then sets the enable flags. CreateStrategy later picks the legs, either from those
 * builders or from GetChainDataForStrategy. It raises ActivateStrategy with a NewStrategyMessage
 * listing the leg symbols and then switches to the ticket tabs. GetChainDataForStrategy is the
 * shared strike lookup over DataSourceFull and DataSourceComplete; the rest of the file
 * unsubscribes market data, releases subscriptions and collections on disposal, and exposes
 * change-notifying properties.
 */
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;
using Client.Providers;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Data.Messages;
using Client.UI.Extensions;
using Client.UI.Interfaces;
using Client.UI.Properties;
using Client.UI.Services;
using Client.UI.Strategies;
using Client.UI.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DynamicData;
using DynamicData.Binding;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows;

namespace Client.UI.ViewModels
{
    public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, IDisposable, ISupportTicketPopulate, ISupportServices, INotifyPropertyChanged
    {
        #region Commands

        /// <summary>
        /// Create tickets from selected row.
        /// </summary>
        /// <param name="optionStrategyType">selected strategy type.</param>
        [GenerateCommand]
        public void CreateStrategy(OptionStrategyType optionStrategyType)
        {
            // The row must still be an OptionMktData that carries call and put level-one data and
            // chain data. If SelectedItem is another type or any of these are null, the user is
            // asked to select again and no message is raised.
            if (!(SelectedItem is OptionMktData optionMktData) || optionMktData.CallL1Data == null || optionMktData.PutL1Data == null || optionMktData.OptionChainData == null)
            {
                _ = new CustomMessageBoxService().Show("Data has changed. Please select again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }

            // list is shared by the cases that take legs from GetChainDataForStrategy or
            // CondorStrategyBuilder. The other builders' results go into lists local to their
            // case.
            List<OptionChainData> list;
            switch (optionStrategyType)
            {
                // Butterfly legs are two strikes from ButterflyStrategyBuilder around the selected
                // put, sent in the order first builder row, selected strike, second builder row.
                // The builder list must hold at least two entries for the indexing to succeed.
                case OptionStrategyType.BuyButterflyPut:
                case OptionStrategyType.SellButterflyPut:
                    List<OptionChainData> source = ButterflyStrategyBuilder.GetChainDataForButterflyStrategy(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ToList();

                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        source[0].PutSymbolData,
                        optionMktData.OptionChainData.PutSymbolData,
                        source[1].PutSymbolData
                    }));
                    break;
                // Uses the same wing lookup as the put butterfly, but all three legs use call
                // symbols.
                case OptionStrategyType.BuyButterflyCall:
                case OptionStrategyType.SellButterflyCall:
                    List<OptionChainData> source2 = ButterflyStrategyBuilder.GetChainDataForButterflyStrategy(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ToList();

                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        source2[0].CallSymbolData,
                        optionMktData.OptionChainData.CallSymbolData,
                        source2[1].CallSymbolData
                    }));
                    break;
                // Covered call sends a single option leg, the selected row's call; married put
                // below does the same with the selected put.
                case OptionStrategyType.BuyCoveredCall:
                case OptionStrategyType.SellCoveredCall:
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.CallSymbolData,
                    }));
                    break;
                case OptionStrategyType.BuyMarriedPut:
                case OptionStrategyType.SellMarriedPut:
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.PutSymbolData
                    }));
                    break;
                // All four straddle variants send the call and put of the selected strike, call
                // first. Only the strategy type in the message tells them apart.
                case OptionStrategyType.BuyStraddleCall:
                case OptionStrategyType.SellStraddleCall:
                case OptionStrategyType.BuyStraddlePut:
                case OptionStrategyType.SellStraddlePut:
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.CallSymbolData,
                        optionMktData.OptionChainData.PutSymbolData
                    }));
                    break;
                // Vertical call pairs the selected call with the call at the nearest strike above
                // it in the same expiry. Example: with strikes 97.5, 100 and 102.5 and 100
                // selected, the legs are 100 and 102.5. IsCallSpreadEnable is set only when such a
                // higher strike exists.
                case OptionStrategyType.BuyVerticalCall:
                case OptionStrategyType.SellVerticalCall:
                    list = GetChainDataForStrategy(PriceComparison.Higher, 1).ToList();
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.CallSymbolData,
                        list[0].CallSymbolData
                    }));
                    break;
                // The iron condor put builder returns three chain rows. The first supplies a call,
                // the selected row supplies the second call, and rows two and three supply puts,
                // in that order.
                case OptionStrategyType.BuyIronCondorPut:
                case OptionStrategyType.SellIronCondorPut:
                    List<OptionChainData> source3 = IronCondorStrategyBuilder.GetChainDataForIronCondorStrategy(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly, optionStrategyType).ToList();

                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        source3[0].CallSymbolData,
                        optionMktData.OptionChainData.CallSymbolData,
                        source3[1].PutSymbolData,
                        source3[2].PutSymbolData
                    }));
                    break;
                // Iron condor call reverses the mix. The first two builder rows supply puts,
                // followed by the selected call and the third builder row's call.
                case OptionStrategyType.BuyIronCondorCall:
                case OptionStrategyType.SellIronCondorCall:
                    List<OptionChainData> source4 = IronCondorStrategyBuilder.GetChainDataForIronCondorStrategy(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly, optionStrategyType).ToList();

                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        source4[0].PutSymbolData,
                        source4[1].PutSymbolData,
                        optionMktData.OptionChainData.CallSymbolData,
                        source4[2].CallSymbolData
                    }));
                    break;
                // Condor put places the selected put third among four puts, between builder rows
                // two and three.
                case OptionStrategyType.BuyCondorPut:
                case OptionStrategyType.SellCondorPut:
                    list = CondorStrategyBuilder.GetChainDataForCondorStrategy(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly, optionStrategyType).ToList();
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        list[0].PutSymbolData,
                        list[1].PutSymbolData,
                        optionMktData.OptionChainData.PutSymbolData,
                        list[2].PutSymbolData
                    }));
                    break;
                // Condor call places the selected call second among four calls, after builder row
                // one.
                case OptionStrategyType.BuyCondorCall:
                case OptionStrategyType.SellCondorCall:
                    list = CondorStrategyBuilder.GetChainDataForCondorStrategy(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly, optionStrategyType).ToList();
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        list[0].CallSymbolData,
                        optionMktData.OptionChainData.CallSymbolData,
                        list[1].CallSymbolData,
                        list[2].CallSymbolData
                    }));
                    break;
                // Vertical put mirrors the vertical call using the nearest lower strike. With 100
                // selected from 97.5, 100 and 102.5, the second leg is the 97.5 put.
                case OptionStrategyType.BuyVerticalPut:
                case OptionStrategyType.SellVerticalPut:
                    list = GetChainDataForStrategy(PriceComparison.Lower, 1).ToList();
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.PutSymbolData,
                        list[0].PutSymbolData
                    }));
                    break;
                // Calendar spreads look for the expiry after the selected one in
                // DataSourceComplete, then find the same strike there via the Equal comparison.
                // The message carries the near call and put, followed by the far call and put.
                case OptionStrategyType.BuyCalendarCall:
                case OptionStrategyType.SellCalendarCall:
                case OptionStrategyType.BuyCalendarPut:
                case OptionStrategyType.SellCalendarPut:
                    DateTime base2 = optionMktData.OptionChainData.Expiry;
                    // When no later expiry is found, no message is raised, yet the ticket tabs
                    // below are still shown.
                    if (UIHelper.GetNextExpiryDay(base2, DataSourceComplete?.ToList(), out var result))
                    {
                        list = GetChainDataForStrategy(PriceComparison.Equal, 1, result).ToList();
                        ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                        {
                            optionMktData.OptionChainData.CallSymbolData,
                            optionMktData.OptionChainData.PutSymbolData,
                            list[0].CallSymbolData,
                            list[0].PutSymbolData
                        }));
                    }
                    break;
                // Iron butterfly put sends builder row one's put, then the selected put and call
                // at the centre strike, then builder row two's call.
                case OptionStrategyType.BuyIronButterflyPut:
                case OptionStrategyType.SellIronButterflyPut:
                    List<OptionChainData> source5 = IronButterflyStrategyBuilder.GetStrategyLegs(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ToList();

                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        source5[0].PutSymbolData,
                        optionMktData.OptionChainData.PutSymbolData,
                        optionMktData.OptionChainData.CallSymbolData,
                        source5[1].CallSymbolData
                    }));
                    break;
                // The call version mirrors it: builder row one's call, the selected call and put,
                // then builder row two's put.
                case OptionStrategyType.BuyIronButterflyCall:
                case OptionStrategyType.SellIronButterflyCall:
                    List<OptionChainData> source6 = IronButterflyStrategyBuilder.GetStrategyLegs(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ToList();

                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        source6[0].CallSymbolData,
                        optionMktData.OptionChainData.CallSymbolData,
                        optionMktData.OptionChainData.PutSymbolData,
                        source6[1].PutSymbolData
                    }));
                    break;
                // Strangle put pairs the selected put with the call at the nearest higher strike.
                // This matches IsStranglePutEnable, which requires a higher strike.
                case OptionStrategyType.BuyStranglePut:
                case OptionStrategyType.SellStranglePut:
                    list = GetChainDataForStrategy(PriceComparison.Higher, 1).ToList();
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.PutSymbolData,
                        list[0].CallSymbolData
                    }));
                    break;
                // Strangle call pairs the selected call with the put at the nearest lower strike.
                case OptionStrategyType.BuyStrangleCall:
                case OptionStrategyType.SellStrangleCall:
                    list = GetChainDataForStrategy(PriceComparison.Lower, 1).ToList();
                    ActivateStrategy?.Invoke(this, new NewStrategyMessage(optionStrategyType, new List<OptionSymbolData>
                    {
                        optionMktData.OptionChainData.CallSymbolData,
                        list[0].PutSymbolData
                    }));
                    break;
                // Any strategy type without a case is rejected with an exception instead of
                // opening tickets.
                default:
                    throw new ArgumentOutOfRangeException(nameof(optionStrategyType), optionStrategyType, null);
            }

            // Runs after every handled case and switches the view to the first ticket tab.
            SelectedTicketTabIndex = 0;
            IsShowTicketTabs = true;
        }

        /// <summary>
        /// Recomputes the strategy enable flags for the new selection. Rows marked at-the-money are
        /// skipped entirely, so their flags keep whatever values the previous selection left.
        /// </summary>
        public void OnSelectedItemChanged()
        {
            if (SelectedItem is OptionMktData optionMktData && !optionMktData.OptionChainData.IsATM)
            {
                int lessThanSelectedStrikePrice = 0;
                int higherThanSelectedStrikePrice = 0;
                // Counts up to three strikes on each side of the selected one within the same
                // expiry. Only whether each count reaches one is used below.
                LookUpChainDataForStrategy(ref lessThanSelectedStrikePrice, ref higherThanSelectedStrikePrice, 3);
                // nextExpiryDay has meaning only when the call returns true, which is why the
                // calendar flag tests isNextExpiryDayFound first.
                bool isNextExpiryDayFound = UIHelper.GetNextExpiryDay(((OptionMktData)SelectedItem).OptionChainData.Expiry, DataSourceComplete?.ToList(), out var nextExpiryDay);

                IsPutSpreadEnable = lessThanSelectedStrikePrice >= 1;
                IsCallSpreadEnable = higherThanSelectedStrikePrice >= 1;
                // Strangle put borrows a call from a higher strike and strangle call borrows a put
                // from a lower one. Their conditions are therefore crossed compared with the
                // spreads above.
                IsStranglePutEnable = higherThanSelectedStrikePrice >= 1;
                IsStrangleCallEnable = lessThanSelectedStrikePrice >= 1;
                IsCallPutCalendarEnable = isNextExpiryDayFound && GetChainDataForStrategy(PriceComparison.Equal, 1, nextExpiryDay).Any();
                // The condor, butterfly, iron condor and iron butterfly checks return tasks, and
                // each flag is set in a continuation once its task completes. These flags can
                // therefore change after this method has returned. The single butterfly result
                // drives both the call and put butterfly flags.
                CondorStrategyBuilder.IsCallCondorEnable(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ContinueWith(x => IsCallCondorEnable = x.Result).ConfigureAwait(false);
                CondorStrategyBuilder.IsPutCondorEnable(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ContinueWith(x => IsPutCondorEnable = x.Result).ConfigureAwait(false);
                ButterflyStrategyBuilder.IsButterflyStrategyEnable(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ContinueWith(x => IsCallButterflyEnable = IsPutButterflyEnable = x.Result).ConfigureAwait(false);
                IronCondorStrategyBuilder.IsCallIronCondorEnable(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ContinueWith(x => IsCallIronCondorEnable = x.Result).ConfigureAwait(false);
                IronCondorStrategyBuilder.IsPutIronCondorEnable(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ContinueWith(x => IsPutIronCondorEnable = x.Result).ConfigureAwait(false);
                IronButterflyStrategyBuilder.IsIronButterflyStrategyEnable(DataSourceFull, optionMktData, ShowStrikePxMultipleOfHalfOnly).ContinueWith(x => IsIronButterflyEnable = x.Result).ConfigureAwait(false);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns up to take chain rows near the selected row's strike. It returns none when
        /// nothing is selected or either data source is null. When expiry is not given, it defaults
        /// to the selected row's expiry.
        /// </summary>
        private IEnumerable<OptionChainData> GetChainDataForStrategy(PriceComparison strikePriceComparison, int take, DateTime? expiry = null)
        {
            if (!(SelectedItem is OptionMktData optionMkrData) || DataSourceFull == null || DataSourceComplete == null)
            {
                return Enumerable.Empty<OptionChainData>();
            }

            expiry ??= optionMkrData.OptionChainData.Expiry;

            // With ShowStrikePxMultipleOfHalfOnly set, strikes not divisible by 0.5 are ignored:
            // 101.25 leaves remainder 0.25 and is skipped, while 101.5 is kept. Lower sorts
            // descending and Higher ascending, so Take returns the strikes nearest the selection
            // first. Equal searches DataSourceComplete rather than DataSourceFull, so the calendar
            // spreads can find rows of another expiry. Each query is lazy and runs when the caller
            // enumerates it.
            switch (strikePriceComparison)
            {
                case PriceComparison.Lower:
                    return DataSourceFull.Where(x => (!ShowStrikePxMultipleOfHalfOnly || x.StrikePrice % 0.5m == 0) && x.StrikePrice < optionMkrData.OptionChainData.StrikePrice && x.Expiry == expiry).OrderByDescending(x => x.StrikePrice).Take(take);
                case PriceComparison.Higher:
                    return DataSourceFull.Where(x => (!ShowStrikePxMultipleOfHalfOnly || x.StrikePrice % 0.5m == 0) && x.StrikePrice > optionMkrData.OptionChainData.StrikePrice && x.Expiry == expiry).OrderBy(x => x.StrikePrice).Take(take);
                case PriceComparison.Equal:
                    return DataSourceComplete.Where(x => (!ShowStrikePxMultipleOfHalfOnly || x.StrikePrice % 0.5m == 0) && x.StrikePrice == optionMkrData.OptionChainData.StrikePrice && x.Expiry == expiry).OrderBy(x => x.StrikePrice).Take(take);
                default:
                    return Enumerable.Empty<OptionChainData>();
            }
        }

        /// <summary>
        /// Sets the two counts to the number of lower and higher strikes, each capped at take. If
        /// either ref value arrives negative, both are left unchanged.
        /// </summary>
        private void LookUpChainDataForStrategy(ref int lessThanSelectedStrikePrice, ref int higherThanSelectedStrikePrice, int take)
        {
            if (higherThanSelectedStrikePrice < 0)
            {
                return;
            }

            if (lessThanSelectedStrikePrice < 0)
            {
                return;
            }

            lessThanSelectedStrikePrice = GetChainDataForStrategy(PriceComparison.Lower, take).Count();
            higherThanSelectedStrikePrice = GetChainDataForStrategy(PriceComparison.Higher, take).Count();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Unsubscribes level-one quotes only for a non-empty symbol. It always disposes the grid
        /// subscription and reports the UnSubscribed status, even when the symbol is empty.
        /// </summary>
        public void UnSubscribeData(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                Helper.UnSubscribeL1QuoteDataFromProvider(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            }

            GridDataSubscription?.Dispose();

            UpdateStatus(DataRequestStatus.UnSubscribed, symbol);
        }
        /// <summary>
        /// Handlers are detached before the collections are cleared, so DataSource.Clear below does
        /// not call DataSource_CollectionChanged. For QuotesData, only the first item's handler is
        /// removed.
        /// </summary>
        public void Dispose()
        {
            _logger.Info("{Class} : {Method}, Closing OptionMarketWatch.", nameof(OptionsMarketWatchViewModel), nameof(Dispose));

            if (QuotesData != null)
            {
                QuotesData.First().PropertyChanged -= L1Quote_PropertyChanged;
            }

            if (OptionQuotesData != null)
            {
                OptionQuotesData.CollectionChanged -= OptionQuotesData_CollectionChanged;
            }

            if (DataSource != null)
            {
                DataSource.CollectionChanged -= DataSource_CollectionChanged;
            }

            ConnectionStateSubscription?.Dispose();

            // The collections are emptied first and their references nulled afterwards, so nothing
            // bound to them keeps showing the old rows.
            TabItems?.Clear();
            DayTabItems?.Clear();

            DataSourceFull?.Clear();
            DataSource?.Clear();
            DataSourceComplete?.Clear();

            ConnectionStateSubscription = null;
            QuotesData = null;
            MruList = null;
            TabItems = null;
            DayTabItems = null;
            StrikePxOrExpirySorting = null;
            StrikePriceRangeFilter = null;
            MonthRangeFilter = null;
            CurrentTabFilter = null;
            CurrentDayTabFilter = null;
            OptMwSettings = null;

            // Forces a full garbage collection once the references above have been released.
            GC.Collect();

            _logger.Info("{Class} : {Method}, Option Market Watch window Closed.", nameof(OptionsMarketWatchViewModel), nameof(Dispose));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a prebuilt args instance; each setter below passes its own cached
        /// PropertyChangedEventArgs.
        /// </summary>
        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// All setters below follow one pattern: compare with EqualityComparer&lt;T&gt;.Default,
        /// return if the values are equal, otherwise store the value and raise PropertyChanged.
        /// Assigning the current value raises nothing.
        /// </summary>
        public Guid UniqueId
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                if (EqualityComparer<Guid>.Default.Equals(_uniqueId, value))
                {
                    return;
                }
                _uniqueId = value;
                RaisePropertyChanged(UniqueIdChangedEventArgs);
            }
        }
        /// <summary>
        /// This is a delegate-typed property, not an event, so assigning it replaces any earlier
        /// handler. CreateStrategy invokes it with a null check, so with no handler set, creating a
        /// strategy only switches the tabs.
        /// </summary>
        public EventHandler<NewStrategyMessage> ActivateStrategy
        {
            get
            {
                return _activateStrategy;
            }
            set
            {
                if (EqualityComparer<EventHandler<NewStrategyMessage>>.Default.Equals(_activateStrategy, value))
                {
                    return;
                }
                _activateStrategy = value;
                RaisePropertyChanged(ActivateStrategyChangedEventArgs);
            }
        } 
        public EventHandler DeActivateStrategy
        {
            get
            {
                return _deActivateStrategy;
            }
            set
            {
                if (EqualityComparer<EventHandler>.Default.Equals(_deActivateStrategy, value))
                {
                    return;
                }
                _deActivateStrategy = value;
                RaisePropertyChanged(DeActivateStrategyChangedEventArgs);
            }
        } 
        public OptionStrategyFactory OptionStrategyHelper
        {
            get
            {
                return _optionStrategyHelper;
            }
            set
            {
                if (EqualityComparer<OptionStrategyFactory>.Default.Equals(_optionStrategyHelper, value))
                {
                    return;
                }
                _optionStrategyHelper = value;
                RaisePropertyChanged(OptionStrategyHelperChangedEventArgs);
            }
        } 
        public OptionsChainViewType OptionsChainViewType
        {
            get
            {
                return _optionsChainViewType;
            }
            set
            {
                if (EqualityComparer<OptionsChainViewType>.Default.Equals(_optionsChainViewType, value))
                {
                    return;
                }
                _optionsChainViewType = value;
                RaisePropertyChanged(OptionsChainViewTypeChangedEventArgs);
            }
        } 
        public bool IsMonthTabVisible
        {
            get
            {
                return _isMonthTabVisible;
            }
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isMonthTabVisible, value))
                {
                    return;
                }
                _isMonthTabVisible = value;
                RaisePropertyChanged(IsMonthTabVisibleChangedEventArgs);
            }
        } 
        public bool IsExpiriesTabVisible
        {
            get
            {
                return _isExpiriesTabVisible;
            }
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isExpiriesTabVisible, value))
                {
                    return;
                }
                _isExpiriesTabVisible = value;
                RaisePropertyChanged(IsExpiriesTabVisibleChangedEventArgs);
            }
        } 
        public int ExpiryGroupIndex
        {
            get
            {
                return _expiryGroupIndex;
            }
            set
            {
                if (EqualityComparer<int>.Default.Equals(_expiryGroupIndex, value))
                {
                    return;
                }
                _expiryGroupIndex = value;
                RaisePropertyChanged(ExpiryGroupIndexChangedEventArgs);
            }
        } 
        public EventLoopScheduler Scheduler
        {
            get
            {
                return _scheduler;
            }
            set
            {
                if (EqualityComparer<EventLoopScheduler>.Default.Equals(_scheduler, value))
                {
                    return;
                }
                _scheduler = value;
                RaisePropertyChanged(SchedulerChangedEventArgs);
            }
        } 
        /// <summary>
        /// List&lt;T&gt; compares by reference. Assigning a new list with the same holidays still
        /// raises PropertyChanged, while changing the contents of the current list does not.
        /// </summary>
        public List<MarketHoliday> MarketHolidaysList
        {
            get
            {
                return _marketHolidaysList;
            }
            set
            {
                if (EqualityComparer<List<MarketHoliday>>.Default.Equals(_marketHolidaysList, value))
                {
                    return;
                }
                _marketHolidaysList = value;
                RaisePropertyChanged(MarketHolidaysListChangedEventArgs);
            }
        } 
        #endregion
    }
}
