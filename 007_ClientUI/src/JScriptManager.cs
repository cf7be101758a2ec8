/*
 * Connects a chart page running in a ChromiumWebBrowser to the client's market data, account
 * streams and order handling. The constructor opens continuous streams for open orders, positions,
 * executions and, optionally, buying power; each stream's subscriber rewrites a shared dictionary
 * under a lock, and the fetch methods hand that same live dictionary to the caller. Quote
 * subscriptions are kept per symbol and push each new last trade into the page by calling a script
 * function. Historical bars are fetched on request by turning the page's interval and period into
 * a bar code and gathering the provider's rows into a list. Order placement, cancel and replace
 * read the page's expando payloads, build order messages and hand them to OrderManager on the
 * dispatcher, while Closing or the finalizer releases the streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CefSharp.Wpf;
using Client.Communication;
using Client.Global.Extensions;
using Client.Global.CustomCollections;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DynamicData;
using Client.MktLibBO.BusinessObjects;
using Client.LibBO.Transactional;

using NLog;
using System.ComponentModel;

namespace Client.UI
{
    /// <summary>
    /// Instances hold state for a single browser: the stream subscriptions are made in the
    /// constructor, and Closing must run before the instance is dropped so the provider-side
    /// subscriptions are ended as well as the local ones.
    /// </summary>
    public class JScriptManager
    {
        /// <summary>
        /// Raised by fetchInitialData with the requested symbol before the first bars are loaded;
        /// pagination requests do not raise it.
        /// </summary>
        public delegate void SymbolUpdated(string symbol);

        private readonly ILogger _logger = LogManager.GetLogger("ReportLogger");

        private ChromiumWebBrowser browser;

        /// <summary>
        /// Open orders grouped by symbol; each group is keyed by the entry's "id" value, which
        /// holds the order's QOrderID as text, so for example OpenOrders["ABC"]["1234"] is the
        /// chart form of order 1234.
        /// </summary>
        public Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>> OpenOrders { get; set; } = new Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>>();

        /// <summary>
        /// Positions keyed by the cache key of the position stream; each value is the chart form
        /// built by TransformPositionToChartPosition plus a "prevClose" entry.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> Positions { get; set; } = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Executions grouped by symbol and keyed by ExecID, filled from the executions stream and
        /// read through fetchTrades.
        /// </summary>
        private Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>> Trades { get; set; } = new Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>>();

        /// <summary>
        /// Balance values shown by the page; the buying power stream writes into it under a lock on
        /// this same instance, so the reference is never replaced.
        /// </summary>
        private Dictionary<string, object> Balance { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Holds the local Rx subscriptions of the four account streams; Closing and the finalizer
        /// dispose it.
        /// </summary>
        private CompositeDisposable Disposables { get; set; } = new CompositeDisposable();

        /// <summary>
        /// One quote subscription per symbol, created by subscribe and removed by unsubscribe or on
        /// browser unload; a new subscribe for a symbol disposes the earlier one first.
        /// </summary>
        private ConcurrentDictionary<string, IDisposable> subscriptions = new ConcurrentDictionary<string, IDisposable>();

        public string Symbol { get; set; }

        /// <summary>
        /// Used in both directions: page times arrive in UTC and are converted here before querying
        /// bars, and trade times from quotes are taken as local to this zone and converted back to
        /// UTC for the page.
        /// </summary>
        private readonly TimeZoneInfo infotime = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        private bool IsLoadingOpenOrders { get; set; }

        private IDisposable OHLCDataSubscription;

        /// <summary>
        /// Its token is passed to every bar request in FetchOHLCData.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Ordered from largest to smallest because GetValidPeriod returns the first entry that
        /// divides the requested period, giving the largest supported divisor.
        /// </summary>
        List<int> minutePeriodSupported = new List<int>() { 60, 30, 15, 10, 6, 5, 3, 2, 1 };

        public event SymbolUpdated SymbolUpdatedEvent;
        public IMessageBoxService MessageBoxService { get; private set; }

        public INotificationService NotificationBoxService { get; private set; }

        public IDispatcherService DispatcherService { get; private set; }

        public string Layout { get; set; }

        /// <summary>
        /// The quote object of the most recent subscribe call; getShortSellDesc and getHaltReason
        /// read it, so they describe that symbol even when several are subscribed.
        /// </summary>
        private L1QuoteData _L1QuoteData { get; set; }

        private ChartSettings ChartSetting { get; set; }
        public string selectedColor { get; set; }

        /// <summary>
        /// The stream loaders run before the services and browser are stored, so none of them may
        /// use those members.
        /// </summary>
        public JScriptManager(IMessageBoxService messageBoxService, IDispatcherService dispatcherService, ChromiumWebBrowser browser, INotificationService notificationService, ChartSettings _settings, string _selectedColor)
        {
            // Must be set before the loaders run, because StartLoadingOpenOrders and
            // StartLoadingPosition read its permission flags; a null settings object makes them
            // log the error and skip their stream.
            ChartSetting = _settings;

            selectedColor = _selectedColor;
            
            StartLoadingOpenOrders();
            
            StartLoadingPosition();
            StartLoadingTrades();
            // Buying power is loaded only when this global flag is set; otherwise Balance stays
            // empty.
            if (Helper.LoadBuyingPower)
            {
                StartLoadingBuyingPower();
            }
            
            MessageBoxService = messageBoxService;
            NotificationBoxService = notificationService;
            DispatcherService = dispatcherService;
            this.browser = browser;
            // On unload only the quote subscriptions are released; the account streams remain
            // until Closing.
            browser.Unloaded += Browser_Unloaded;
            browser.LoadingStateChanged += Browser_LoadingStateChanged;
        }

        /// <summary>
        /// Writes the browser's loading flag to the console on each loading state change.
        /// </summary>
        private void Browser_LoadingStateChanged(object sender, CefSharp.LoadingStateChangedEventArgs e)
        {
            Console.WriteLine(e.Browser.IsLoading);
        }

        /// <summary>
        /// Only the per-symbol quote subscriptions are released on unload; the order, position,
        /// execution and balance streams stay in Disposables until Closing releases them.
        /// </summary>
        private void Browser_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (var symbol in this.subscriptions.Keys.ToList())
            {
                this.subscriptions.TryRemove(symbol, out var subscription);
                subscription?.Dispose();
            }
        }

        /// <summary>
        /// The layout string is held only in memory; setLayout stores what the page sends and
        /// getLayout returns it unchanged, or null if nothing was stored.
        /// </summary>
        public string getLayout()
        {
            return this.Layout;
        }

        public void setLayout(string layout)
        {
            this.Layout = layout;
        }

        /// <summary>
        /// Returns the JSON array text for the requested chart menu from the shared settings, and
        /// an empty string for an unknown name or a null value.
        /// </summary>
        public string getChartMenuProperties(string propertyName)
        {
            switch (propertyName)
            {
                case "interval":
                    return UI.Managers.Settings.Instance.ChartSettings.IntervalJsonArray ?? "";
                case "theme":
                    return UI.Managers.Settings.Instance.ChartSettings.ThemeJsonArray ?? "";
                case "view":
                    return UI.Managers.Settings.Instance.ChartSettings.ViewJsonArray ?? "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Stores the page's menu edits in the shared chart settings; each case writes its outcome
        /// to the matching Json property, so listeners of that property see either the saved value,
        /// the deleted id or a marker string.
        /// </summary>
        public void onSaveCalled(string type, string response)
        {
            switch (type)
            {
                case "interval":
                    var interval = response;
                    // When AddInterval returns true the marker "ERROR" is written instead of the
                    // interval; otherwise the interval text itself is written.
                    if (UI.Managers.Settings.Instance.ChartSettings.AddInterval(interval))
                    {
                        UI.Managers.Settings.Instance.ChartSettings.IntervalsJson = "ERROR";
                    }
                    else
                    {
                        UI.Managers.Settings.Instance.ChartSettings.IntervalsJson = interval;
                    }
                    break;
                case "interval-del":
                    // Parsing first makes a non-numeric id throw a FormatException before anything
                    // is deleted.
                    var id = int.Parse(response);
                    UI.Managers.Settings.Instance.ChartSettings.DeleteInterval(response);
                    UI.Managers.Settings.Instance.ChartSettings.IntervalsJson = response;
                    break;
                case "view":
                    var view = response;
                    if (UI.Managers.Settings.Instance.ChartSettings.AddView(view))
                    {
                        UI.Managers.Settings.Instance.ChartSettings.ViewsJson = "ERROR";
                    }
                    else
                    {
                        UI.Managers.Settings.Instance.ChartSettings.ViewsJson = view;
                    }
                    break;
                case "view-del":
                    // As with intervals, a non-numeric view id throws before DeleteView runs.
                    var viewId = int.Parse(response);
                    UI.Managers.Settings.Instance.ChartSettings.DeleteView(response);
                    UI.Managers.Settings.Instance.ChartSettings.ViewsJson = response;
                    break;
                case "custom-theme":
                    var customTheme = response;
                    UI.Managers.Settings.Instance.ChartSettings.ThemesJson = customTheme;
                    break;
                case "custom-theme-del":
                    // A deleted theme is signalled by prefixing its name, so "Dark" is written as
                    // "DELETE_Dark".
                    UI.Managers.Settings.Instance.ChartSettings.ThemesJson = "DELETE_" + response;
                    break;
            }
        }

        /// <summary>
        /// Removes and disposes the quote subscription for the symbol; the period, interval and
        /// series arguments are not used, and an unknown symbol does nothing.
        /// </summary>
        public void unsubscribe(string symbol, object period, object interval, bool series)
        {
            this.subscriptions.TryRemove(symbol, out var subscription);
            subscription?.Dispose();
        }

        /// <summary>
        /// Starts streaming last trades for a symbol into the page; period and interval are not
        /// used, and series is passed through to the script call.
        /// </summary>
        public void subscribe(string symbol, object period, object interval, bool series)
        {
            // Any earlier subscription for the same symbol is disposed first so two handlers never
            // push the same symbol.
            this.subscriptions.TryGetValue(symbol, out IDisposable subscriptionToDispose);
            subscriptionToDispose?.Dispose();
            // The shared field is replaced on every call, so the halt and short-sale getters
            // follow the latest symbol subscribed.
            _L1QuoteData = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            // The handler captures this local rather than the field, so a later subscribe for
            // another symbol does not redirect this symbol's updates.
            var l1QuoteData = _L1QuoteData;
            // The filter passes changes to the trade fields, the short-sale and halt reason texts,
            // and an empty property name, which by the PropertyChanged convention means every
            // property changed.
            var subscription = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                h => l1QuoteData.PropertyChanged += h,
                h => l1QuoteData.PropertyChanged -= h)
                .Select(x => x.EventArgs)
                .Where(x => x.PropertyName == "Last" || x.PropertyName == "LastQuantity" || x.PropertyName == "TradeTime" || x.PropertyName == "ShortSalePriceRestrictedDescription" || x.PropertyName == "TradingStatusReasonDetail" || x.PropertyName == "")
                .Subscribe(x =>
                {
                    updateChart(l1QuoteData,symbol, series);
                });

            // One push is made immediately so the page gets the current last trade without waiting
            // for the next change.
            updateChart(_L1QuoteData,symbol, series);
            // Stored after the push so unsubscribe or unload can dispose it later.
            this.subscriptions.AddOrUpdate(symbol, subscription);
        }

        /// <summary>
        /// Sends one quote tick to the page, with the trade time rebuilt as a full UTC timestamp.
        /// </summary>
        private void updateChart(L1QuoteData l1QuoteData, string symbol, bool series)
        {
            // Nothing is sent while the main frame cannot run scripts or when the quote has no
            // trade time yet.
            if (!browser.CanExecuteJavascriptInMainFrame || !l1QuoteData.TradeTime.HasValue)
                return;
            // Today's date in the exchange zone supplies the day, because TradeTime carries only
            // the time of day.
            DateTime xDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, infotime).Date;

            // Example: a trade time of 10:15:30 on a day when the zone is four hours behind UTC
            // becomes 14:15:30.000Z after the conversion below.
            DateTime now = (l1QuoteData.TradeTime.HasValue) ? xDate.Add(l1QuoteData.TradeTime.Value) : default;

            // The script function receives last price, last quantity, the UTC time text, a null,
            // true, the symbol and the series flag, in that order.
            browser.ExecuteScriptAsync("quoteFeedSimulator.updateCharData", l1QuoteData.Last, l1QuoteData.LastQuantity, TimeZoneInfo.ConvertTimeToUtc(now, infotime).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), null, true, symbol, series);
        }

        /// <summary>
        /// Maps a requested minute period to the largest supported period that divides it, so 45
        /// gives 15, 90 gives 30 and 7 gives 1; a period of 0 gives 60 because 0 divides evenly by
        /// the first entry.
        /// </summary>
        public int GetValidPeriod(int potentialPeriod)
        {

            foreach (int period in minutePeriodSupported)
            {

                if (potentialPeriod % period == 0)
                    return period;
            }
            // Reached only when no entry divides the period, for example for a negative odd value;
            // 1 is returned as the finest supported period.
            return 1;

        }

        /// <summary>
        /// The first load for a symbol; listeners are told the symbol before the bars are fetched,
        /// and the extended-hours argument is not used.
        /// </summary>
        public async Task<IEnumerable<OHLCData>> fetchInitialData(string symbol, string startDate, string endDate, string interval, int period, object isExtented)
        {
            SymbolUpdatedEvent(symbol);
            return await FetchOHLCData(symbol, startDate, endDate, interval, period);
        }

        /// <summary>
        /// Same fetch as the first load but without raising SymbolUpdatedEvent.
        /// </summary>
        public async Task<IEnumerable<OHLCData>> fetchPaginationData(string symbol, string startDate, string endDate, string interval, int period, object isExtented)
        {
            return await FetchOHLCData(symbol, startDate, endDate, interval, period);
        }

        /// <summary>
        /// Gathers the provider's bars for one range into a list; the start and end strings must be
        /// UTC in the exact ISO form with milliseconds and a trailing Z, or ParseExact throws.
        /// </summary>
        private async Task<IEnumerable<OHLCData>> FetchOHLCData(string symbol, string startDate, string endDate, string interval, int period)
        {
            string bar = "";
            // The bar code is a letter for the unit, and for minutes the letter plus the validated
            // period, so minute with period 45 gives "i15" and day gives "d".
            switch (interval)
            {
                case "second":
                    {
                        bar = "t"; break;

                    }

                case "minute":
                    {
                        bar = "i";
                        
                        bar += GetValidPeriod(period).ToString();
                        break;
                    }
                case "day":
                    {
                        bar = "d"; break;

                    }
                case "week":
                    {
                        bar = "w"; break;

                    }
                case "month":
                    {
                        bar = "m"; break;

                    }
                // An unknown interval leaves the bar code empty and the request is still sent with
                // it.
                default:
                    break;

            }
            
            // Example: 14:30:00.000Z in winter, when the zone is five hours behind UTC, becomes
            // 09:30:00 local and is sent as "yyyy-MM-dd 09:30:00".
            var start = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(startDate, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture), infotime );
            var end = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(endDate, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture), infotime);
            List<OHLCData> data = new List<OHLCData>();
            OHLCDataSubscription?.Dispose();

           // The returned task finishes only when the provider's change stream completes or the
           // shared token is cancelled; until then rows are collected as they arrive.
           await  Helper.GetOHLCDataFromProvider<IObservableList<OHLCData>>(symbol, bar, start.ToString("yyyy-MM-dd HH:mm:ss"), end.ToString("yyyy-MM-dd HH:mm:ss"), StaticData.Instance.MarketDataAggrementsAccepted)
                    .Connect()
                    .ForEachAsync(x =>
                    {
                        foreach (Change<OHLCData> item in x)
                        {
                            switch (item.Reason)
                            {
                                // Only additions are collected; removals, replacements and clears
                                // from the source list are not applied to the result.
                                case ListChangeReason.Add:
                                    data.Add(item.Item.Current);
                                    break;
                                case ListChangeReason.AddRange:
                                    data.AddRange(item.Range);
                                    break;
                                case ListChangeReason.Clear:
                                default:
                                    break;
                            }
                        }
                    },
                        cancellationTokenSource.Token);

                // Rows appear in the order the add changes arrived.
                return  data;
        }

        public List<OHLCData> fetchUpdateData(string symbol,DateTime startDate, object param)
        {
            return new List<OHLCData>();
        }

        /// <summary>
        /// Returns the live Balance dictionary itself rather than a copy, so the caller sees later
        /// writes from the buying power stream.
        /// </summary>
        public Dictionary<string, object> fetchBalances()
        {
            try
            {
                lock (this.Balance)
                {
                    return this.Balance;
                }
            }
            catch (Exception)
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Ends the account streams: the local subscriptions are disposed first, then the provider
        /// is asked to unsubscribe each query, using the same permission flags that decided whether
        /// the order and position streams were started.
        /// </summary>
        public void Closing()
        {
            Disposables.Dispose();
            if( ChartSetting.IsOrderAllowed)
            {
                UnsubscribeDTORequest(QueryType.OpenOrders);

            }
            // Executions are always unsubscribed because StartLoadingTrades runs regardless of
            // permissions.
            UnsubscribeDTORequest(QueryType.Executions);
            if( ChartSetting.IsPositionAllowed)
            {
                UnsubscribePosition(QueryType.EquityPositions);

            }
        }

        /// <summary>
        /// Subscribes to the buying power stream and copies each added or updated record into
        /// Balance.
        /// </summary>
        private void StartLoadingBuyingPower()
        {
            try
            {
                // This query comes back as an expando holding the provider name under "Provider"
                // and the query under "QueryObject"; a missing key throws and is logged by the
                // outer catch.
                ExpandoObject obj = QueryGenerator.Instance.GetContinousQuery(QueryType.BuyingPower, false, "", "", "");

                var provider = GlobalProvider.Instance.GetProvider<IDataProvider>((obj as IDictionary<string, object>)["Provider"].ToString());
                if (provider != null)
                {
                    ((IDataProvider<ExpandoObject>)provider).GetData<IObservableCache<ExpandoObject, string>>((obj as IDictionary<string, object>)["QueryObject"] as ExpandoObject)
                          .Connect()
                        .Subscribe(updates =>
                        {
                            try
                            {
                                lock (this.Balance)
                                {
                                    foreach (var record in updates)
                                    {
                                        // Only additions and updates change Balance; a removed
                                        // record leaves the last values in place.
                                        switch (record.Reason)
                                        {
                                            case ChangeReason.Add:
                                            case ChangeReason.Update:

                                                TransformBuyingPowerToBalance(record.Current, this.Balance);
                                                break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }).DisposeWith(Disposables);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }

        }

        /// <summary>
        /// Writes the page's balance fields; liquidity, unsettled cash and profit or loss are fixed
        /// at integer zero, while cash and buying power come from "Cash" and "AvailableBP" with 0.0
        /// when absent.
        /// </summary>
        private void TransformBuyingPowerToBalance(ExpandoObject buyingPower, Dictionary<string, object> obj)
        {
            try
            {
                obj.AddOrUpdate("liquidity", 0);
                obj.AddOrUpdate("unsettledCash", 0);
                obj.AddOrUpdate("cash", buyingPower.GetValueOrDefault("Cash", 0.0));
                obj.AddOrUpdate("profitLoss", 0);
                obj.AddOrUpdate("buyingPower", buyingPower.GetValueOrDefault("AvailableBP", 0.0));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Returns the live OpenOrders dictionary, not a copy, so later stream updates show through
        /// the returned reference.
        /// </summary>
        public Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>> fetchOpenOrders()
        {
            try
            {
                lock (this.OpenOrders)
                {
                    return this.OpenOrders;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return new Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>>();
            }
        }

        /// <summary>
        /// Subscribes to the open orders stream and keeps OpenOrders in step with it: adds and
        /// updates fill or refresh an entry, removes delete it.
        /// </summary>
        public void StartLoadingOpenOrders()
        {
            try
            {
                // Without order permission no stream is started and OpenOrders stays empty.
                if (!ChartSetting.IsOrderAllowed)
                {
                    return;
                }

                var queryRequest = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OpenOrders, false, "", "", "");

                var provider = GlobalProvider.Instance.GetProvider<IDataProvider<QueryDetail>>(queryRequest.Provider);
                if (provider != null)
                {
                    provider.GetData<IObservableCache<Order, string>>(queryRequest.QueryObject)
                          .Connect()
                        .Subscribe(updates =>
                        {
                            try
                            {
                                lock (this.OpenOrders)
                                {
                                    foreach (var record in updates)
                                    {
                                        var symbol = record.Current.Symbol;
                                        // Records without a symbol or an order key are skipped
                                        // entirely, since both are needed to place the entry.
                                        var orderkey = this.GetOrderKey(record.Current);

                                        if (!string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(orderkey))
                                        {
                                            switch (record.Reason)
                                            {
                                                case ChangeReason.Add:
                                                case ChangeReason.Update:

                                                    // A symbol group is created on first use with the
                                                    // entry's "id" value as its key.
                                                    if (!OpenOrders.ContainsKey(symbol))
                                                    {
                                                        OpenOrders.Add(symbol, new ConcreteKeyedCollection<string, Dictionary<string, object>>(x => x["id"] as string));
                                                    }

                                                    // A new entry starts with only its id, and the
                                                    // transform below fills the rest; an existing entry
                                                    // is updated in place so references held by the page
                                                    // stay valid.
                                                    if (!OpenOrders[symbol].Contains(orderkey))
                                                    {
                                                        OpenOrders[symbol].Add(new Dictionary<string, object> { { "id", orderkey } });
                                                    }

                                                    TransformOrderToChartOrder(record.Current, OpenOrders[symbol][orderkey]);

                                                    break;
                                                case ChangeReason.Remove:
                                                    if (OpenOrders.ContainsKey(symbol))
                                                    {
                                                        // Removing the last order of a symbol also removes
                                                        // the symbol, so the page never receives an empty
                                                        // group.
                                                        OpenOrders[symbol].Remove(orderkey);
                                                        if (OpenOrders[symbol].Count == 0)
                                                        {
                                                            OpenOrders.Remove(symbol);
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }).DisposeWith(Disposables);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// The order key is QOrderID as text, matching the "id" that CancelOrder and ReplaceOrder
        /// parse back into a number.
        /// </summary>
        private string GetOrderKey(Order order)
        {
            return order.QOrderID.ToString();
        }

        /// <summary>
        /// Copies order fields into the chart entry under the names the page and CheckOrderModified
        /// read.
        /// </summary>
        private void TransformOrderToChartOrder(Order order, Dictionary<string, object> obj)
        {
            try
            {
                var action = order.Side;
                // Side codes are mapped as "1" to buy, "2" to sell and "5" to short; any other
                // code becomes an empty action.
                action = action == "1" ? "buy" : (action == "2" ? "sell" : (action == "5" ? "short" : ""));
                obj.AddOrUpdate("action", action);
                obj.AddOrUpdate("quantity", order.OrderQty);
                obj.AddOrUpdate("CompleteQuantity", order.CompleteQty);
                obj.AddOrUpdate("CumQty", order.CumQty);
                obj.AddOrUpdate("MaxFloor", order.MaxFloor);
                obj.AddOrUpdate("limit", order.Price);
                obj.AddOrUpdate("tif", order.TIFDesc);
                // The currency is fixed as USD for every entry.
                obj.AddOrUpdate("currency", "USD");
                obj.AddOrUpdate("destination", order.Destination);
                obj.AddOrUpdate("stop", order.StopPx);
                obj.AddOrUpdate("ordType", order.OrdType);
                // The raw TimeInForce value is kept under "tifValue" next to the "tif"
                // description, because cancel and replace read the raw value back.
                obj.AddOrUpdate("tifValue", order.TimeInForce);
                obj.AddOrUpdate("account", order.Account);
                obj.AddOrUpdate("symbol", order.Symbol);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Returns the live Positions dictionary rather than a copy.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> fetchPositions()
        {
            try
            {
                lock (this.Positions)
                {
                    return this.Positions;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return new Dictionary<string, Dictionary<string, object>>();
            }
        }

        /// <summary>
        /// Subscribes to the positions stream and keeps Positions in step, skipped when positions
        /// are not permitted.
        /// </summary>
        public void StartLoadingPosition()
        {
            try
            {
                if (!ChartSetting.IsPositionAllowed)
                {
                    return;
                }

                var queryRequest = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.EquityPositions, false, "", "", "");

                var provider = GlobalProvider.Instance.GetProvider<IDataProvider<QueryDetail>>(queryRequest.Provider);
                if (provider != null)
                {
                    // The subscription uses the inner query of the request, and
                    // UnsubscribePosition unsubscribes with that same inner query.
                    provider.GetData<IObservableCache<PositionWithMKTDataObject, string>>(queryRequest.QueryObject.InnerQuery.QueryObject)
                          .Connect()
                        .Subscribe(updates =>
                        {
                            try
                            {
                                lock (this.Positions)
                                {
                                    foreach (var record in updates)
                                    {
                                        if (!string.IsNullOrEmpty(record.Key))
                                        {
                                            switch (record.Reason)
                                            {
                                                case ChangeReason.Add:
                                                case ChangeReason.Update:

                                                    // The previous close is read from the quote only
                                                    // when a position first appears; later updates
                                                    // refresh the position fields but keep that first
                                                    // "prevClose".
                                                    if (!Positions.ContainsKey(record.Key))
                                                    {
                                                        var item = new Dictionary<string, object>();
                                                        L1QuoteData l1QuoteData = record.Current.L1Data;
                                                        item.Add("prevClose", l1QuoteData.Close);
                                                        TransformPositionToChartPosition(record.Current.Position, item);
                                                        Positions.Add(record.Key, item);
                                                    }
                                                    else
                                                    {
                                                        TransformPositionToChartPosition(record.Current.Position, Positions[record.Key]);
                                                    }


                                                    break;
                                                case ChangeReason.Remove:
                                                    if (Positions.ContainsKey(record.Key))
                                                    {
                                                        Positions.Remove(record.Key);
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, ex.Message);
                            }
                        }).DisposeWith(Disposables);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// "basis" and "price" both take the average price, and the account is taken from ClientID.
        /// </summary>
        private void TransformPositionToChartPosition(Position position, Dictionary<string, object> obj)
        {
            try
            {
                obj.AddOrUpdate("Symbol", position.Symbol);
                obj.AddOrUpdate("posstatus", position.PositionString);
                obj.AddOrUpdate("quantity", position.CompleteExecQty);
                obj.AddOrUpdate("basis", position.AvgPrice);
                obj.AddOrUpdate("price", position.AvgPrice);
                obj.AddOrUpdate("Account", position.ClientID);
                obj.AddOrUpdate("currency", "USD");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Returns the live Trades dictionary rather than a copy.
        /// </summary>
        public Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>> fetchTrades()
        {
            try
            {
                lock (this.Trades)
                {
                    return this.Trades;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return new Dictionary<string, ConcreteKeyedCollection<string, Dictionary<string, object>>>();
            }
        }

        /// <summary>
        /// Subscribes to the executions stream; no permission check applies, and only add and
        /// remove changes reach the handler.
        /// </summary>
        private void StartLoadingTrades()
        {
            try
            {
                var queryRequest = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Executions, false, "", "", "");

                var provider = GlobalProvider.Instance.GetProvider<IDataProvider<QueryDetail>>(queryRequest.Provider);
                if (provider != null)
                {
                    provider.GetData<IObservableCache<Execution, string>>(queryRequest.QueryObject)
                        .Connect()
                        .WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                        .Subscribe(updates =>
                        {
                            try
                            {
                                lock (this.Trades)
                                {
                                    foreach (var record in updates)
                                    {
                                        var symbol = record.Current.Symbol;
                                        var tradekey = this.GetTradeKey(record.Current);

                                        // A record passes this check when either the symbol or the
                                        // execution id is non-empty.
                                        if (!string.IsNullOrEmpty(symbol) || !string.IsNullOrEmpty(tradekey))
                                        {
                                            switch (record.Reason)
                                            {
                                                case ChangeReason.Add:
                                                case ChangeReason.Update:

                                                    // Groups are created per symbol and keyed by ExecID,
                                                    // in the same way as open orders.
                                                    if (!Trades.ContainsKey(symbol))
                                                    {
                                                        Trades.Add(symbol, new ConcreteKeyedCollection<string, Dictionary<string, object>>(x => x["id"] as string));
                                                    }

                                                    if (!Trades[symbol].Contains(tradekey))
                                                    {
                                                        Trades[symbol].Add(new Dictionary<string, object> { { "id", tradekey } });
                                                    }

                                                    TransformTradesToChartTrades(record.Current, Trades[symbol][tradekey]);

                                                              break;
                                                              case ChangeReason.Remove:
                                                            if (Trades.ContainsKey(symbol))
                                                            {
                                                                // A group that becomes empty is removed along with
                                                                // its last execution.
                                                                Trades[symbol].Remove(tradekey);
                                                                if (Trades[symbol].Count == 0)
                                                                {
                                                                    Trades.Remove(symbol);
                                                                }
                                                            }
                                                            break;
                                                        case ChangeReason.Refresh:
                                                            break;
                                                        case ChangeReason.Moved:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, ex.Message);
                                }
                            }).DisposeWith(Disposables);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                    }
                }

        /// <summary>
        /// Executions are keyed by ExecID.
        /// </summary>
        private string GetTradeKey(Execution order)
        {
            return order.ExecID;
        }

        private void TransformTradesToChartTrades(Execution trade, Dictionary<string, object> obj)
        {
            try
            {
                // The time is sent as milliseconds since the Unix epoch, so a TransactTime one day
                // after the epoch becomes 86,400,000.
                obj.AddOrUpdate("time", (long)trade.TransactTime.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds);
                obj.AddOrUpdate("quantity", trade.LastShares);
                obj.AddOrUpdate("complete_quantity", trade.CompleteLastShares);
                obj.AddOrUpdate("basis", trade.AvgPx);
                obj.AddOrUpdate("price", trade.LastPx);
                obj.AddOrUpdate("currency", "USD");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Stores the page's symbol and, when this window has a link colour, publishes it to the
        /// windows sharing that colour.
        /// </summary>
        public void setSymbol(string symbol)
        {
            // Every character except letters, digits and dots is removed, so "brk/b " becomes
            // "brkb" while "BRK.B" is kept; null or empty becomes an empty string.
            Symbol = (string.IsNullOrEmpty(symbol) ? "" : Regex.Replace(symbol, @"[^a-zA-Z0-9.]", ""));

            // Nothing is published when no colour is set or when the colour equals this one
            // excluded value.
            if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
            {
                dynamic linkedData = new ExpandoObject();
                linkedData.Symbol = Symbol;
                LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, linkedData);
            }
        }

        /// <summary>
        /// Builds a new order message from the page's payload, runs the fat finger checks and sends
        /// it through OrderManager with the resulting warning.
        /// </summary>
        public void placeOrder(ExpandoObject order)
        {
            _logger.Info("{Class} : {Method}, Placing Ordre frmo Chart window.", "JScriptManager", "placeOrder");

            // "buy" maps to Buy and "sell" to SellLong; any other action, including a missing one,
            // becomes SellShort.
            ENSide side = order.GetValueOrDefault<string>("action", null) == "buy" ? ENSide.Buy : order.GetValueOrDefault<string>("action", null) == "sell" ? ENSide.SellLong : ENSide.SellShort;
            long quantity = order.GetValueOrDefault("quantity", 0);
            string symbol = order.GetValueOrDefault<string>("symbol", null);
            string tif = order.GetValueOrDefault<string>("tif", null);
            string account = order.GetValueOrDefault<string>("account", null);
            string destination = order.GetValueOrDefault<string>("destination", null);
            string type = order.GetValueOrDefault<string>("type", null);

            double limit = 0, stop = 0;

            // The limit is read only when the payload has one and the type is not "3"; otherwise
            // it stays 0.
            if (type != "3" && (order as IDictionary<string, object>).ContainsKey("limit"))
            {
                try
                {
                    // If reading the value as a double throws, it is read again as an integer, so
                    // whole-number values from the page still load.
                    limit = order.GetValueOrDefault("limit", 0.0);
                }
                catch
                {
                    limit = order.GetValueOrDefault("limit", 0);
                }
            }
            // The stop follows the same rule with type "2" excluded, and also falls back to an
            // integer read.
            if (type != "2" && (order as IDictionary<string, object>).ContainsKey("stop"))
            {
                try
                {
                    stop = order.GetValueOrDefault("stop", 0.0);
                }
                catch
                {
                    stop = order.GetValueOrDefault("stop", 0);
                }
            }

            var normalMessage = new BindableOEMessage();

            // The message and sub-message tags come from the enum values cast to characters, as
            // does the side.
            normalMessage.MessageTag = (char)ENMessageType.Order;
            normalMessage.SubMessageTag = (char) ENSubMessageType.PlaceOrder;
            normalMessage.Side = ((char)side).ToString();
            normalMessage.OrderQty = quantity;
            normalMessage.Symbol = symbol;
            normalMessage.TimeInForce = tif.ToString();
            normalMessage.Price = Convert.ToDecimal(limit);
            normalMessage.OrdType = type;
            normalMessage.Account = account;
            normalMessage.Destination = destination;
            normalMessage.CommType = '\0'.ToString();
            normalMessage.StopPx = Convert.ToDecimal(stop);

            var l1Quote = new L1Quote();

            // A fresh quote is fetched for the symbol because the fat finger checks compare the
            // order against it.
            L1QuoteData l1QuoteData = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            l1Quote.Quote = l1QuoteData;

            var GenerateSettings = Managers.Settings.Instance.GeneralSettings;

            var baseOrderPosition = UIHelper.GetPosition(normalMessage.Symbol, normalMessage.Account);
            // The warning text is produced before sending and passed along, so OrderManager
            // decides how to present it.
            var warningMsg = UIHelper.OrderFatFingerChecks(normalMessage, null, l1Quote, GenerateSettings, baseOrderPosition, GenerateSettings.TicketSettings);


            // The send runs on the dispatcher so OrderManager and any message boxes it shows are
            // used from the UI thread.
            DispatcherService.Invoke(() =>
            {
                OrderManager.Instance.PerformAction(new CommandInfo()
                {
                    Command = "SendOrder",
                    Args = new object[] { normalMessage, this.MessageBoxService, true, null, warningMsg, false, 0, PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsLocateAllowed") }

                });
            });




        }

        /// <summary>
        /// Builds a cancel request from the page's order entry and sends it through OrderManager on
        /// the dispatcher.
        /// </summary>
        public void CancelOrder(ExpandoObject order)
        {
            _logger.Info("{Class} : {Method}, Cancelling order from the Chart window.", "JScriptManager", "CancelOrder");

            // The "id" must be the numeric QOrderID text written by GetOrderKey; a missing or
            // non-numeric id makes long.Parse throw before anything is sent.
            long orderId = long.Parse(order.GetValueOrDefault<string>("id", null));

            Order cancelOrder = new Order();
            cancelOrder.QOrderID = orderId;
            cancelOrder.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;
            cancelOrder.IsAccepted = true;

            cancelOrder.Symbol = order.GetValueOrDefault<string>("symbol", null);
            cancelOrder.Account = order.GetValueOrDefault<string>("account", null);
            cancelOrder.TimeInForce = order.GetValueOrDefault<string>("tifValue", null);
            cancelOrder.OrdType = order.GetValueOrDefault<string>("ordType", null);
            cancelOrder.TIFDesc = order.GetValueOrDefault<string>("tif", null);

            // The booth comes from the account's entry in the account list when it has one,
            // otherwise from the default booth, and the target location is set to the same value.
            cancelOrder.BoothID = StaticData.Instance.CmbAccounts.Contains(cancelOrder.Account) ? (StaticData.Instance.CmbAccounts[cancelOrder.Account].GetValueOrDefault("Booth", StaticData.Instance.BoothID)) : StaticData.Instance.BoothID;
            cancelOrder.TargetLocationID = cancelOrder.BoothID;

            DispatcherService.Invoke(() =>
            {

                // The order is wrapped in an array, so the command receives a list of orders to
                // cancel.
                OrderManager.Instance.PerformAction(new CommandInfo()
                {
                    Command = "CancelOrder",

                    Args = new object[]
                    {new object[] { cancelOrder }, this.MessageBoxService, true, this.NotificationBoxService }
                });
            });

        }

        /// <summary>
        /// Builds a replace request from the page's payload, where each changeable field is an
        /// object with "old" and "new" values, and sends it only when it differs from the cached
        /// open order.
        /// </summary>
        public void ReplaceOrder(ExpandoObject order)
        {

            decimal CumQty;
            _logger.Info("{Class} : {Method}, Cancelling order from the Chart window.", "JScriptManager", "ReplaceOrder");
            string symbol = order.GetValueOrDefault<string>("symbol", null);
            long orderId = long.Parse(order.GetValueOrDefault<string>("id", null));
            string tif = order.GetValueOrDefault<string>("tifValue", null);
            string type = order.GetValueOrDefault<string>("ordType", null);
            string destination = order.GetValueOrDefault<string>("destination", null);
            string account = order.GetValueOrDefault<string>("account", null);
            string side = order.GetValueOrDefault<string>("action", null);

            // Maps the page's action back to side codes, the reverse of
            // TransformOrderToChartOrder: buy to "1", sell to "2", short to "5".
            side = side == "buy" ? "1" : (side == "sell" ? "2" : (side == "short" ? "5" : ""));


            BindableOEMessage replaceOrder = new BindableOEMessage
            {
                QOrderID = orderId,
                Symbol = symbol,
                TimeInForce = tif,
                OrdType = type,
                Destination = destination,
                Account = account,
                Side = side
            };
            // A field is changed only when its "new" value is present and non-null; for example
            // {"quantity":{"old":100,"new":200}} sets OrderQty to 200.
            if (GetNewValue(order, "quantity", out dynamic quantity))
            {
                replaceOrder.OrderQty = Convert.ToInt64(quantity);
            }
            if (GetNewValue(order, "limit", out dynamic limit))
            {
                replaceOrder.Price = Convert.ToDecimal(limit);
            }
            
             // The executed quantity defaults to zero and is passed to the replace command as a
             // separate argument rather than set on the message.
             CumQty = 0;
            if (GetNewValue(order, "CumQty", out dynamic cumQty))
            {
                CumQty = Convert.ToDecimal(cumQty);
            }
             
            if (GetNewValue(order, "MaxFloor", out dynamic maxFloor))
            {
                replaceOrder.MaxFloor = Convert.ToInt64(maxFloor);
            }

            var l1Quote = new L1Quote();
            L1QuoteData l1QuoteData = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);

            l1Quote.Quote = l1QuoteData;
            var GenerateSettings = Managers.Settings.Instance.GeneralSettings;
            var baseOrderPosition = UIHelper.GetPosition(replaceOrder.Symbol, replaceOrder.Account);
            // The fat finger checks run on the replacement message against a fresh quote and the
            // current position before the modification check.
            var warningMsg = UIHelper.OrderFatFingerChecks(replaceOrder, null, l1Quote, GenerateSettings, baseOrderPosition, GenerateSettings.TicketSettings);
            // The stop is taken from its "new" value, or from "old" when no new value is given; a
            // missing "stop" object leaves stop null, and whether ExistsValue can be called on null
            // depends on that extension.
            ExpandoObject stop = order.GetValueOrDefault<ExpandoObject>("stop", null);
            if (stop.ExistsValue("new") && stop.GetValueOrDefault<object>("new", null) != null)
            {
                replaceOrder.StopPx = Convert.ToDecimal(stop.GetValueOrDefault<object>("new", null));
            }
            else if (stop.ExistsValue("old"))
            {
                replaceOrder.StopPx = Convert.ToDecimal(stop.GetValueOrDefault<object>("old", null));
            }
            // The replacement is sent only when quantity, limit or stop differs from the cached
            // entry; otherwise the user is told to modify the order.
            if (CheckOrderModified(replaceOrder))
            {
                DispatcherService.Invoke(() =>
                {
                    OrderManager.Instance.PerformAction(new CommandInfo()
                    {
                        Command = "ReplaceOrder",
                        Args = new object[] { replaceOrder, this.MessageBoxService, true, null, warningMsg, CumQty, false, 0, PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsModifyCancelAllowed"), PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsLocateAllowed") }

                    });
                });
            }
            else
            {
                DispatcherService.Invoke(() =>
                {
                    this.MessageBoxService.ShowMessage("Kindly Modify this order to proceed", "Error", MessageButton.OK, MessageIcon.Information);
                });
            }
        }
        /// <summary>
        /// Looks up the cached entry with the same id in the symbol's open order group and reports
        /// whether quantity, limit or stop differs; the group must exist, since the Dictionary
        /// indexer throws KeyNotFoundException for a missing symbol.
        /// </summary>
        public bool CheckOrderModified(BindableOEMessage replaceOrder)
        {
            foreach (Dictionary<string, object> item in OpenOrders[replaceOrder.Symbol])
            {
                // Values are compared as text, so a replacement quantity of 200 against a cached
                // 100 compares "200" with "100" and counts as modified.
                if (item["id"].ToString() == replaceOrder.QOrderID.ToString() && (replaceOrder.OrderQty.ToString() != item["quantity"].ToString() || replaceOrder.Price.ToString() != item["limit"].ToString() || replaceOrder.StopPx.ToString() != item["stop"].ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads the "new" member of a nested payload object; it returns true only when the
        /// property exists, the nested object has "new" and that value is non-null, and any
        /// exception during the read yields false with the default value.
        /// </summary>
        private bool GetNewValue<T>(ExpandoObject order, string propName, out T value)
        {

            if (order.ExistsValue(propName))
            {
                try
                {
                    ExpandoObject obj = order.GetValueOrDefault<ExpandoObject>(propName, null);

                    // With dynamic as the type argument the default is null, so a "new" holding
                    // null counts as absent.
                    if (obj.ExistsValue("new") && obj.GetValueOrDefault("new", default(T)) != null)
                    {
                        value = obj.GetValueOrDefault("new", default(T));
                        return true;
                    }
                }
                catch (Exception)
                {
                    value = default(T);
                    return false;
                }

            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Maps each time-in-force short name to its key; entries sharing a short name collapse
        /// into one member.
        /// </summary>
        public ExpandoObject getTifs()
        {
            var data = StaticData.Instance.CmbTIF;
            ExpandoObject tifs = new ExpandoObject();
            foreach (var item in data)
            {
                tifs.AddOrUpdate(item.GetValueOrDefault<string>("ShortName", null), item.GetValueOrDefault<string>("Key", null));
            }


            return tifs;
        }
        /// <summary>
        /// Maps order type names to keys, leaving out the entry whose key is "1".
        /// </summary>
        public ExpandoObject getOrderType()
        {
            var data = StaticData.Instance.CmbOrderTypes;
            ExpandoObject orderTypes = new ExpandoObject();
            foreach (var item in data)
            {
                if (item.GetValueOrDefault<string>("Key", null) != "1")
                {
                    orderTypes.AddOrUpdate(item.GetValueOrDefault<string>("Name", null), item.GetValueOrDefault<string>("Key", null));

                }
            }


            return orderTypes;
        }

        /// <summary>
        /// Builds a nested map from each relation key to its destinations, each destination name
        /// mapped to its record id.
        /// </summary>
        public ExpandoObject getDestination()
        {

            var data = StaticData.Instance.CmbEquityDestinationsAccountRelationWith;
            ExpandoObject destination = new ExpandoObject();
            ExpandoObject destinationAccount = new ExpandoObject();
            foreach (var item in data)
            {
                // A new inner object is made for each key so groups do not share members.
                destinationAccount = new ExpandoObject();
                item.Value.ForEach(x => destinationAccount.AddOrUpdate(x.GetValueOrDefault<string>("Name", null), x.GetValueOrDefault<string>("RecordID", null)));
                destination.AddOrUpdate(item.Key, destinationAccount);
            }
            return destination;
        }
        /// <summary>
        /// Same shape as getDestination but built from the booth destination list.
        /// </summary>
        public ExpandoObject getBoothDestination()
        {

            var data = StaticData.Instance.CmbEquityBoothDestinations;
            ExpandoObject destination = new ExpandoObject();
            ExpandoObject destinationAccount = new ExpandoObject();

            foreach (var item in data)
            {
                destinationAccount = new ExpandoObject();
                item.Value.ForEach(x => destinationAccount.AddOrUpdate(x.GetValueOrDefault<string>("Name", null), x.GetValueOrDefault<string>("RecordID", null)));
                destination.AddOrUpdate(item.Key, destinationAccount);
            }
            return destination;
        }

        /// <summary>
        /// Maps account names to account keys.
        /// </summary>
        public ExpandoObject getAccounts()
        {
            var data = StaticData.Instance.CmbAccounts;
            ExpandoObject accounts = new ExpandoObject();
            foreach (var item in data)
            {
                accounts.AddOrUpdate(item.GetValueOrDefault<string>("Name", null), item.GetValueOrDefault<string>("Key", null));
            }


            return accounts;
        }

        /// <summary>
        /// Uses the same account list as getAccounts but maps each name to its booth instead of its
        /// key.
        /// </summary>
        public ExpandoObject getAccountBooths()
        {
            var data = StaticData.Instance.CmbAccounts;
            ExpandoObject accounts = new ExpandoObject();
            foreach (var item in data)
            {
                accounts.AddOrUpdate(item.GetValueOrDefault<string>("Name", null), item.GetValueOrDefault<string>("Booth", null));
            }


            return accounts;
        }

        /// <summary>
        /// Builds a nested map from each key of the account sides list to its side names and keys.
        /// </summary>
        public ExpandoObject getAccountSides()
        {
            var data = StaticData.Instance.CmbAccountSides;
            ExpandoObject destination = new ExpandoObject();
            ExpandoObject sideAccount = new ExpandoObject();
            foreach (var item in data)
            {
                sideAccount = new ExpandoObject();
                item.Value.ForEach(x => sideAccount.AddOrUpdate(x.GetValueOrDefault<string>("Name", null), x.GetValueOrDefault<string>("Key", null)));
                destination.AddOrUpdate(item.Key, sideAccount);
            }
            return destination;
        }
        public bool getIsOrderAllowed()
        {
            return ChartSetting.IsOrderAllowed;
        }
        public bool getIsPositionAllowed()
        {
            return ChartSetting.IsPositionAllowed;
        }

        /// <summary>
        /// Reads the most recently subscribed quote; returns an empty string before any subscribe
        /// call.
        /// </summary>
        public string getShortSellDesc()
        {
            if (_L1QuoteData != null)
                return _L1QuoteData.ShortSalePriceRestrictedDescription;
            return "";
        }

        /// <summary>
        /// Returns "status : reason" only when both texts are present on the latest quote,
        /// otherwise an empty string.
        /// </summary>
        public string getHaltReason()
        {
            if (_L1QuoteData != null && !string.IsNullOrEmpty(_L1QuoteData.TradingStatusDetail) && !string.IsNullOrEmpty(_L1QuoteData.TradingStatusReasonDetail))
                return _L1QuoteData.TradingStatusDetail + " : " + _L1QuoteData.TradingStatusReasonDetail;
            else
                return "";
        }


        /// <summary>
        /// Both permission getters read the ticket window permissions, the same flags placeOrder
        /// and ReplaceOrder pass to OrderManager.
        /// </summary>
        public bool getIsOrderCreationAllowed()
        {

            return PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsOrderCreationAllowed");
        }
        public bool getIsOrderModificationCancellationAllowed()
        {

            return PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsModifyCancelAllowed");
        }
        /// <summary>
        /// Sends an unsubscribe for the inner query, matching the inner query StartLoadingPosition
        /// subscribed with; nothing is sent when no streamable provider is found.
        /// </summary>
        public void UnsubscribePosition(QueryType queryType)
        {
            var queryRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest(queryType, "");

            var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);
            if (dataProvider != null)
            {
                dataProvider.UnSubscribe(queryRequest.QueryObject.InnerQuery.QueryObject);
            }
        }

        /// <summary>
        /// Sends an unsubscribe for the whole query object, used for the open orders and executions
        /// streams.
        /// </summary>
        public void UnsubscribeDTORequest(QueryType queryType)
        {
            var queryRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest(queryType, "");

            var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);
            if (dataProvider != null)
            {
                dataProvider.UnSubscribe(queryRequest.QueryObject);
            }
        }

        /// <summary>
        /// The stream subscriptions are released in Closing; the finalizer releases them as well
        /// in case Closing was never called.
        /// </summary>
        ~JScriptManager()
        {
            Disposables.Dispose();
        }
    }
}
