/*
 * Mirrors a live feed of equity positions into a keyed list of ticker items, one item per symbol
 * and account. Assigning Parameter runs the POCO change hook OnParameterChanged, which subscribes
 * to the provider's cache of PositionWithMKTData and forwards adds and removes to SetDataToTicker.
 * SetDataToTicker queues each change onto the captured GUI dispatcher, where SymbolList is updated
 * and each position's PropertyChanged is hooked so later quote or fill changes come back as
 * updates. PositionWithMKTDatas is the shared set of hooked positions, and updates for positions
 * outside it are dropped. Closing tears down the subscription, the handlers and the provider
 * query.
 */
using Client.Common;
using Client.Global;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UC;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using DynamicData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NLog;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class SymbolTickerViewModel : ISupportParentViewModel
    {
        /// <summary>
        /// Holds the cache subscription made in OnParameterChanged; Closing disposes it so no
        /// further adds or removes arrive.
        /// </summary>
        private IDisposable gridDataSubscription;

        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Supplies the foreground and background color strings that ChangeControlColors turns into
        /// brushes.
        /// </summary>
        private PositionTickerSettings PosTickersettings;

        /// <summary>
        /// Captured once in the constructor; every list change is queued onto it, so SymbolList is
        /// only touched on that thread.
        /// </summary>
        private Dispatcher GUIdispatcher;
        private CancellationTokenSource cancellationTokenSource;

        

        public virtual object Parameter { get; set; }
        public virtual FlyoutViewModel FlyoutDataContext { get; set; }
        /// <summary>
        /// Keyed by SymbolId, which SetDataToTicker sets to the symbol and account joined by an
        /// underscore.
        /// </summary>
        public virtual ObservableKeyedCollection<string, PositionSymbolTickerViewModel> SymbolList { get; set; }
        public virtual double TickerLength { get; set; }
        public object ParentViewModel { get; set; }
        /// <summary>
        /// Positions whose PropertyChanged is currently hooked; SetDataToTicker ignores Update
        /// calls for positions not in this set.
        /// </summary>
        public virtual HashSet<PositionWithMKTData> PositionWithMKTDatas {get;set;}
        public virtual double Too { get; set; }
        public virtual double Froom { get; set; }

        /// <summary>
        ///  Constructor
        /// </summary>
        public SymbolTickerViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Position ticker window.", nameof(SymbolTickerViewModel), nameof(SymbolTickerViewModel));

            // Takes the dispatcher of the constructing thread, so the view model must be created
            // on the UI thread for list updates to reach the view.
            GUIdispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            
            // The query object carries the "Provider" and "QueryObject" values that
            // OnParameterChanged subscribes with and Closing unsubscribes with.
            Parameter = QueryGenerator.Instance.GetContinousQuery(QueryType.EquityPositions, false, "","","");

            SymbolList = new ObservableKeyedCollection<string, PositionSymbolTickerViewModel>(x => x.SymbolId.ToString());

            FlyoutDataContext = new FlyoutViewModel(null);
             PosTickersettings = TickerSettingManager.Instance.PosTickerSettings;
             PositionWithMKTDatas = new HashSet<PositionWithMKTData>();
            cancellationTokenSource = new();

        }



        /// <summary>
        /// Disposes the subscription before unhooking handlers so no new add can hook a handler
        /// after the loop, then sends the provider an unsubscribe built from the same QueryType.
        /// </summary>
        public void Closing()
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();

            gridDataSubscription?.Dispose();

            foreach (var item in PositionWithMKTDatas)
            {
                if (item != null)
                {
                    item.PropertyChanged -= Notify_PropertyChanged;
                }
            }
            if (Parameter is ExpandoObject)
            {
                ExpandoObject unsubQ_NewVersion = QueryGenerator.Instance.GetUnsubscribeQuery((Parameter as ExpandoObject).GetValue<QueryType>("QueryType"), string.Empty);
                var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>(unsubQ_NewVersion.GetValue<string>("Provider"));
                (dataProvider as IStreamableDataProvider<ExpandoObject>)?.UnSubscribe(unsubQ_NewVersion.GetValue<ExpandoObject>("QueryObject"));
            }
        }


        /// <summary>
        /// Shows the ticker settings flyout anchored to the given element, with FlyoutDataContext
        /// as its data context.
        /// </summary>
        public void OpenSettings(object parameter)
        {
            FlyoutManager.Instance.ShowFlyout("TickerSettingsView", parameter as UIElement, FlyoutDataContext, this);
        }

      
        #region Methods

        /// <summary>
        /// executes when the INotifyPropery Changed event raises
        /// </summary>
        protected virtual void OnParameterChanged()
        {


            try
            {
                // When Parameter is not an ExpandoObject, nothing is subscribed and the list stays
                // empty.
                if (Parameter is ExpandoObject)
                {
                    var dataProvider =
                    GlobalProvider.Instance.GetProvider<IDataProvider>((Parameter as ExpandoObject).GetValue<string>(
                        "Provider"));
                    if (dataProvider != null)
                    {
                        // Only adds and removes pass the filter; value changes inside a position
                        // arrive through its PropertyChanged event instead.
                        this.gridDataSubscription = (dataProvider as IDataProvider<ExpandoObject>).GetData<IObservableCache<PositionWithMKTData, string>>(
                       (Parameter as ExpandoObject).GetValue<ExpandoObject>("QueryObject"))
                   .Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                   .ObserveOnDispatcher()
                   .Subscribe((updates) =>
                   {
                       foreach (var update in updates)
                       {
                           switch (update.Reason)
                           {
                               case ChangeReason.Add:
                                   SetDataToTicker(update.Current, ChangeReason.Add);
                                   break;

                               case ChangeReason.Remove:
                                 
                                   // The list removal is only queued at Background priority, so
                                   // the position is taken out of the set and unhooked right away
                                   // to stop its updates in the meantime.
                                   SetDataToTicker(update.Current,ChangeReason.Remove);
                                   PositionWithMKTDatas.Remove(update.Current);
                                   if (update.Current != null)
                                   {
                                       update.Current.PropertyChanged -= Notify_PropertyChanged;
                                   }
                                   break;

                               default:
                                   break;
                           }
                       }
                   });
                    }
                }
            }
            catch (Exception ex)
            {

                // A failure here is only logged; gridDataSubscription stays unset and the ticker
                // receives no data.
                _logger.Error(ex, ex.Message);
            }
            
        }

        private void Notify_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name signals that all properties changed, so it refreshes the
            // ticker like the named price and quantity fields.
            if (e.PropertyName == string.Empty || e.PropertyName == "Position.AvgPrice" || e.PropertyName ==
                 "Position.ExecQty" || e.PropertyName == "L1Data.DisplayLast" || e.PropertyName == "Position.PositionString")
            {
                SetDataToTicker((PositionWithMKTData)sender, ChangeReason.Update);
            }
        }

        /// <summary>
        /// Applies one add, update or remove for a position to SymbolList. The work is queued on
        /// the GUI dispatcher, so it runs after the caller returns.
        /// </summary>
        private void SetDataToTicker(PositionWithMKTData data, ChangeReason reason)
        {
            try
            {
                // Once the dispatcher is shutting down nothing can be queued, so the position is
                // only unhooked to stop further callbacks.
                if (GUIdispatcher != null && !GUIdispatcher.HasShutdownStarted && !GUIdispatcher.HasShutdownFinished)
                {
                    GUIdispatcher?.BeginInvoke(DispatcherPriority.Background, () =>
                    {
                        var MFPositionTickerItem = data.Position;
                        string PositionSTring = MFPositionTickerItem.PositionString;
                        string symb = MFPositionTickerItem.Symbol;
                        
                        // The list key, for example symbol "ABC" and account "A1" give "ABC_A1",
                        // so one symbol held in two accounts yields two items.
                        string UniqueID = symb +"_"+ MFPositionTickerItem.Account;

                        if (reason == ChangeReason.Remove)
                        {
                            PositionWithMKTDatas.Remove(data);
                            data.PropertyChanged -= Notify_PropertyChanged;
                            if (SymbolList.Contains(UniqueID))
                            {
                                SymbolList.Remove(SymbolList[UniqueID]);
                            }
                            return;
                        }
                        // A late update from a position already removed from the set is dropped
                        // instead of re-adding its item.
                        if (reason == ChangeReason.Update && !PositionWithMKTDatas.Contains(data))
                        {
                            return;
                        }

                        if (SymbolList.Contains(UniqueID))
                        {

                            var SymbObject = SymbolList[UniqueID];
                            // A position string starting with "F" takes the existing item off the
                            // ticker while the position stays hooked.
                            if (PositionSTring.StartsWith("F") || reason == ChangeReason.Remove)
                            {
                                this.SymbolList.Remove(SymbObject);
                                return;
                            }
                            if (reason == ChangeReason.Update)
                            {
                                var UnRealPnl = GetUnRealizePnl(data.Position, data.L1Data);
                                if (UnRealPnl.HasValue)
                                {
                                    // Dollar format with parentheses for losses: 1234.5 gives
                                    // "$1,234.50" and -1234.5 gives "($1,234.50)".
                                    SymbObject.SymbAttribute = UnRealPnl.Value.ToString("$#,##0.00;($#,##0.00)");
                                }
                                else
                                {
                                    // Shown when there is no last price to compute a P&L from.
                                    SymbObject.SymbAttribute = "-.--";
                                }
                                SymbObject.TickerParamter = data;
                                SymbObject.TickerParamter2 = UnRealPnl;
                                return;
                            }


                        }
                        else
                        {
                            // Also reached by an update for a hooked position with no item, so a
                            // position whose string no longer starts with "F" gets its item back.
                            if (!PositionSTring.StartsWith("F"))
                            {
                                var SymbObject = PositionSymbolTickerViewModel.Create();
                                SymbObject.Symbol = symb;
                                SymbObject.SymbolId = UniqueID;
                                var UnRealPnl = GetUnRealizePnl(data.Position, data.L1Data);
                                if (UnRealPnl.HasValue)
                                {                                   
                                    SymbObject.UnRealpnl = UnRealPnl.Value;
                                    SymbObject.SymbAttribute = UnRealPnl.Value.ToString("$#,##0.00;($#,##0.00)");
                                }
                                else
                                {
                                    SymbObject.SymbAttribute = "-.--";
                                }
                                SymbObject.PositionString = PositionSTring;
                                SymbObject.TickerParamter2 = UnRealPnl;
                                SymbObject.TickerParamter = data;

                                this.SymbolList.Add(SymbObject);
                            }
                            if (data != null)
                            {
                                // Removing before adding keeps exactly one handler when the same
                                // position is added again.
                                data.PropertyChanged -= Notify_PropertyChanged;
                                data.PropertyChanged += Notify_PropertyChanged;
                                this.PositionWithMKTDatas.Add(data);
                            }
                            
                        }
                    });
                }
                else
                {
                    if (data != null)
                    {
                        data.PropertyChanged -= Notify_PropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Positive P&amp;L uses the profit color, negative the loss color, and zero or no value a
        /// fixed gray; a position string starting with "S" gets the short background, any other the
        /// long one.
        /// </summary>
        private void ChangeControlColors(TickerControl control, double? unRealPnl, string PositionSTring)
        {
            control.SymbolColor = ConvertFromString(PosTickersettings.SymbolForeground);

            if (unRealPnl != null && unRealPnl.Value > 0)
            {
                control.SymbAttributeColor = ConvertFromString(PosTickersettings.ProfitForeground);
            }
            else if (unRealPnl != null && unRealPnl.Value < 0)
            {
                control.SymbAttributeColor = ConvertFromString(PosTickersettings.LossForeground);
            }
            else
            {
                control.SymbAttributeColor = ConvertFromString("#FFBFBFBF");
            }
            if (PositionSTring.StartsWith("S"))
            {
                control.TickerBackGround = ConvertFromString(PosTickersettings.ShortBackground);
            }
            else
            {
                control.TickerBackGround = ConvertFromString(PosTickersettings.LongBackground);
            }

        }

        /// <summary>
        /// Returns (last − average price) × executed quantity, for example (10.5 − 10) × 200 = 100.
        /// A DisplayLast of 0 means no usable quote and yields null. Position is read dynamically,
        /// so AvgPrice and ExecQty are resolved at run time.
        /// </summary>
        private double? GetUnRealizePnl(object Position, L1QuoteData L1data)
        {
            double? pnl = null;
            if (L1data.DisplayLast != 0)
            {
                dynamic position = Position;
                pnl = (L1data.DisplayLast - position.AvgPrice) * position.ExecQty;
            }
            return pnl;
        }

        private Brush ConvertFromString(string color)
        {
            // Parses strings such as "#FFBFBFBF" into a brush; a string the converter cannot parse
            // throws.
            return (Brush)new BrushConverter().ConvertFromString(color);
        }

        #endregion Methods

        public void ApplyChanges()
        {
        }
    }

}
