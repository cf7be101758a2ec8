/*
 * Keeps a market ticker window's rows in step with the saved ticker settings. It holds two
 * symbol-keyed row collections: SymbolList for the single-value Ask, Bid and Last tickers, and
 * AskBidLastSymbolList for the combined Bid/Ask/Last and Ask/Bid/Last tickers. A ticker type comes
 * either from the parent's TickerTypeParameter change or from restored state, and either path
 * rebuilds one list on the dispatcher. After that, the global settings-change event adds and
 * removes rows to match the symbol selection. When the dispatcher shuts down, every row is
 * unsubscribed.
 */
#region Using Namespaces

using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.UI.CustomEvents;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using Microsoft.CSharp.RuntimeBinder;

using NLog;
#endregion

namespace Client.UI.ViewModels
{
    /// <summary>
    /// MktTickerViewModel
    /// </summary>
    [POCOViewModel]
    public class MktTickerViewModel : StateAwareViewModel, ISupportParentViewModel
    {
        #region Service Properties (Accessing DevExpress Dependency Services in POCO)
        /// <summary>
        /// Gets the dispatcher service.
        /// </summary>
        /// <value>
        /// The dispatcher service.
        /// </value>
        protected IDispatcherService DispatcherService { get { return this.GetService<IDispatcherService>(); } }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the symbol list.
        /// </summary>
        /// <value>
        /// The symbol list.
        /// </value>
        public virtual ObservableKeyedCollection<string, TickersControlViewModel> SymbolList { get; set; }

        /// <summary>
        /// Gets or sets the ask bid last symbol list.
        /// </summary>
        /// <value>
        /// The ask bid last symbol list.
        /// </value>
        public virtual ObservableKeyedCollection<string, AskBidLastTickersControlViewModel> AskBidLastSymbolList { get; set; }

        /// <summary>
        /// Gets or sets the type of the ticker parameter.
        /// </summary>
        /// <value>
        /// The type of the ticker parameter.
        /// </value>
        public virtual string TickerTypeParameter { get; set; }
        /// <summary>
        /// Gets or sets the name of the ticker.
        /// </summary>
        /// <value>
        /// The name of the ticker.
        /// </value>
        public virtual string TickerName { get; set; }

        

        /// <summary>
        /// The parent view model
        /// </summary>
        public virtual object ParentViewModel { get; set; }
        /// <summary>
        /// The font family
        /// </summary>
        public virtual string FontFamily { get; set; }
        /// <summary>
        /// The font size
        /// </summary>
        public virtual int FontSize { get; set; }

        /// <summary>
        /// The ask bid last ticker
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is ask bid last ticker; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsAskBidLastTicker { get; set; }
        #endregion

        #region Variables

        /// <summary>
        /// The logger
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MktTickerViewModel"/> class.
        /// </summary>
        public MktTickerViewModel()
        {
            Name = "MktTickerViewModel";
            // Both collections are keyed by Symbol, so Contains, the indexer and Remove below all
            // take the symbol string rather than a row object.
            SymbolList = new ObservableKeyedCollection<string, TickersControlViewModel>(x => x.Symbol);
            AskBidLastSymbolList = new ObservableKeyedCollection<string, AskBidLastTickersControlViewModel>(x => x.Symbol);
            // The change event is a singleton, so every ticker window receives every settings
            // change. The handler filters by ticker type.
            MktTickerChangeEvent.Instance.MktTickerChangedEvent += Instance_MktTickerChangedEvent;
            // Dispatcher.CurrentDispatcher is the dispatcher of the thread running this
            // constructor. Its shutdown is the one point where the event subscription and the row
            // subscriptions are released.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Currents the dispatcher shutdown started.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Removing a newly built delegate works because delegate removal matches by target and
            // method, not by instance.
            MktTickerChangeEvent.Instance.MktTickerChangedEvent -= new MktTickerChangeEvent.MktTickerChangeddelegate(Instance_MktTickerChangedEvent);
            // Both lists are walked, because which one is filled depends on the ticker type.
            foreach (TickersControlViewModel mktTickers in SymbolList)
            {
                mktTickers.UnsubscribeSymbol();
            }
            foreach (AskBidLastTickersControlViewModel mktTickers in AskBidLastSymbolList)
            {
                mktTickers.UnsubscribeSymbol();
            }
        }

     

        #endregion

        #region Methods
        /// <summary>
        /// Called when [parent view model changed].
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            // Under the DevExpress POCO convention, this runs when ParentViewModel is assigned.
            // Both hooks below are skipped if the parent lacks the matching interface.
            var viewmodel = ParentViewModel as INotifyPropertyChanged;
            if (ParentViewModel != null)
            {
                //For getting the notification of DetailedView property changes
                if (viewmodel != null)
                {
                    viewmodel.PropertyChanged += new PropertyChangedEventHandler(NotifyProperty_PropertyChanged);
                }
            }

            // Registering with an IStateInfoHolder parent lets it call GetState and SetState on
            // this view model.
            var parentViewModel = ParentViewModel as IStateInfoHolder;
            if (parentViewModel != null)
                parentViewModel.RegisterState(this);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the NotifyProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void NotifyProperty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to TickerTypeParameter triggers a rebuild. Other parent properties are
            // ignored.
            if (e.PropertyName == "TickerTypeParameter")
            {
                SetTickerTypeData();
            }
        }
        /// <summary>
        /// Sets the ticker type data.
        /// </summary>

        private void SetTickerTypeData()
        {
            // A direct cast, not "as", so the parent is expected to be a
            // mktTickerBorderlessWindowViewModel whenever this handler fires.
            var viewmodel = (mktTickerBorderlessWindowViewModel)ParentViewModel;
            TickerTypeParameter = viewmodel.TickerTypeParameter.ToString();

            _logger.Info("{Class} : {Method}, Loading MktTicker window for {TickerTypeParameter}.", nameof(MktTickerViewModel), nameof(SetTickerTypeData), TickerTypeParameter);

            // The same two-way split appears in SetState. The two combined type strings use the
            // three-value rows, and every other string uses the single-value rows.
            if (TickerTypeParameter == "Bid/Ask/Last" || TickerTypeParameter == "Ask/Bid/Last")
            {
                SetDataToAkBidLastTicker(TickerTypeParameter);
            }
            else
            {
                SetDataToTicker(TickerTypeParameter);
            }
        }

        #region RegularTicker

        /// <summary>
        /// Sets the data to ticker.
        /// </summary>
        /// <param name="TickerType">Type of the ticker.</param>
        public void SetDataToTicker(string TickerType)
        {
            // With no dispatcher service registered, nothing is rebuilt and the list keeps its
            // previous rows.
            if (DispatcherService != null)
            {
                // BeginInvoke queues the rebuild on the UI thread and returns at once, so callers
                // see the new rows only after the dispatcher runs this lambda.
                DispatcherService.BeginInvoke(() =>
                {
                    // Old rows are unsubscribed before the clear, because once cleared they can no
                    // longer be reached to release their subscriptions.
                    foreach (TickersControlViewModel oldTicker in SymbolList)
                    {
                        oldTicker.UnsubscribeSymbol();
                    }
                    SymbolList.Clear();
                    // Find returns the first settings entry whose TickerType matches; if none
                    // matches, mktticker is null and the list stays empty.
                    var mktticker = MktTickerSettingManager.Instance.Find(x => x.TickerType == TickerType);
                    if (mktticker == null)
                    {
                        return;
                    }
                    // Name and font come from the matched settings entry, so they change only when
                    // a match exists.
                    TickerName = mktticker.TickerName;
                    FontSize = mktticker.FontSize;
                    FontFamily = mktticker.FontFamily;

                    // Only selected entries with a non-empty symbol become rows. For example, the
                    // entries {A selected, "" selected, B not selected} give one row, A.
                    foreach (SymbolData SymbolData in mktticker.SymbolList.FindAll(x => x.Select == true && !String.IsNullOrEmpty(x.Symbol)))
                    {
                        // The Contains check skips a symbol that appears twice in the settings, so
                        // each key is added only once.
                        if (!SymbolList.Contains(SymbolData.Symbol))
                        {
                            // Each new row starts with "-.--" as its displayed value and is tagged
                            // with the ticker type it belongs to.
                            TickersControlViewModel Model = TickersControlViewModel.Create();
                            Model.MktTickerType = TickerType;
                            Model.SymbAttribute = "-.--";
                            Model.Symbol = SymbolData.Symbol;
                            SymbolList.Add(Model);
                        }
                    }

                    _logger.Info("{Class} : {Method}, Loaded Symbols in MktTicker window for {TickerTypeParameter}.", nameof(MktTickerViewModel), nameof(SetDataToTicker), TickerTypeParameter);
                });
            }
        }
        #endregion

        #region AskBidLastTicker

        /// <summary>
        /// Sets the data to ak bid last ticker.
        /// </summary>
        /// <param name="TickerType">
        /// Type of the ticker.
        /// </param>
        public void SetDataToAkBidLastTicker(string TickerType)
        {
            // Mirrors SetDataToTicker but for the three-value rows. The same null-service and
            // queued-execution rules apply.
            if (DispatcherService != null)
            {
                DispatcherService.BeginInvoke(() =>
                {

                    // As in the regular ticker, rows are released before the list is emptied.
                    foreach (AskBidLastTickersControlViewModel oldTicker in AskBidLastSymbolList)
                    {
                        oldTicker.UnsubscribeSymbol();
                    }
                    AskBidLastSymbolList.Clear();
                    // If no settings entry matches, the list stays empty and the name and font
                    // keep their previous values.
                    var bidaskmktticker = MktTickerSettingManager.Instance.Find(x => x.TickerType == TickerType);
                    if (bidaskmktticker == null)
                    {
                        return;
                    }
                    TickerName = bidaskmktticker.TickerName;
                    FontSize = bidaskmktticker.FontSize;
                    FontFamily = bidaskmktticker.FontFamily;

                    // The same filter applies: only selected entries with non-empty symbols, and a
                    // repeated symbol is added once.
                    foreach (SymbolData bidasksymboldataobj in bidaskmktticker.SymbolList.FindAll(x => x.Select == true && !String.IsNullOrEmpty(x.Symbol)))
                    {
                        if (!AskBidLastSymbolList.Contains(bidasksymboldataobj.Symbol))
                        {
                            // All three value fields start as "-.--" so each cell shows the same
                            // text before any value is set.
                            AskBidLastTickersControlViewModel Model = AskBidLastTickersControlViewModel.Create();
                            Model.MktTickerType = TickerType;
                            Model.AskValue = "-.--";
                            Model.BidValue = "-.--";
                            Model.LastValue = "-.--";
                            Model.Symbol = bidasksymboldataobj.Symbol;
                            AskBidLastSymbolList.Add(Model);
                        }
                    }

                    _logger.Info("{Class} : {Method}, Loaded Symbols in MktTicker window for {TickerTypeParameter}.", nameof(MktTickerViewModel), nameof(SetDataToAkBidLastTicker), TickerTypeParameter);

                });

            }
            // This entry is written right after the rebuild is queued, so it comes before the
            // queued lambda's own log line.
            _logger.Info("{Class} : {Method}, Loaded Symbols in MktTicker window for {TickerTypeParameter}.", nameof(MktTickerViewModel), nameof(SetDataToAkBidLastTicker), TickerTypeParameter);
        }

        #endregion

        /// <summary>
        /// Handles the MktTickerChangedEvent event of the Instance control.
        /// </summary>
        /// <param name="MktTicker">The MKT ticker.</param>
        /// <param name="IsColorChange">If set to <c>true</c> [is color change].</param>
        private void Instance_MktTickerChangedEvent(MktTickerSettings MktTicker, bool IsColorChange)
        {
            // Settings changes can arrive on any thread, so all list edits are marshalled onto the
            // UI thread. Without a dispatcher service the change is dropped.
            if (DispatcherService != null)
            {
                DispatcherService.BeginInvoke(() =>
                {
                    _logger.Info("{Class} : {Method}, Updates Occurred for Market Ticker Window {TickerTypeParameter}.", nameof(MktTickerViewModel), nameof(Instance_MktTickerChangedEvent), TickerTypeParameter);
                    // A change for another ticker type is ignored, since every open ticker window
                    // receives every event.
                    if (MktTicker.TickerType == TickerTypeParameter)
                    {
                        // Only the five listed type strings are handled. Any other value matches
                        // no case and changes nothing.
                        switch (TickerTypeParameter)
                        {

                            case "Ask":
                            case "Bid":
                            case "Last":
                                {
                                    var symbolList = MktTicker.SymbolList;
                                    TickerName = MktTicker.TickerName;
                                    FontFamily = MktTicker.FontFamily;
                                    FontSize = MktTicker.FontSize;

                                    

                                    // Only the transitions in the selection are applied, so
                                    // unchanged rows keep their state. For example, with rows {A,
                                    // B} and settings {A unselected, C selected}, A is
                                    // unsubscribed and removed, C is added, and B stays because
                                    // the settings do not mention it.
                                    foreach (SymbolData symbolobj in symbolList)
                                    {
                                        // A row must be unsubscribed before Remove, because
                                        // afterwards it can no longer be reached through the keyed
                                        // list.
                                        if (SymbolList.Contains(symbolobj.Symbol) && !symbolobj.Select)
                                        {
                                            SymbolList[symbolobj.Symbol].UnsubscribeSymbol();
                                            SymbolList.Remove(symbolobj.Symbol);
                                        }
                                        else if (!SymbolList.Contains(symbolobj.Symbol) && symbolobj.Select)
                                        {
                                            TickersControlViewModel Model = TickersControlViewModel.Create();
                                            Model.MktTickerType = MktTicker.TickerType;
                                            Model.SymbAttribute = "-.--";
                                            Model.Symbol = symbolobj.Symbol;
                                            SymbolList.Add(Model);
                                        }
                                    }

                                    // Every remaining row gets the new settings object, including
                                    // rows added just above. Colors are reapplied only when the
                                    // event reports a color change.
                                    foreach (TickersControlViewModel mktTickers in SymbolList)
                                    {
                                        mktTickers.mkttickersettings = MktTicker;
                                        if (IsColorChange)
                                        {
                                            mktTickers.ApplyColorScheme();
                                        }
                                    }
                                    break;
                                }
                            // The combined types use the same diff as the single-value types, but
                            // against AskBidLastSymbolList.
                            case "Bid/Ask/Last":
                            case "Ask/Bid/Last":
                                {
                                    var symbolList = MktTicker.SymbolList;
                                    TickerName = MktTicker.TickerName;
                                    FontFamily = MktTicker.FontFamily;
                                    FontSize = MktTicker.FontSize;

                                    // Same selection diff: present and unselected means remove,
                                    // absent and selected means add with "-.--" in all three value
                                    // fields.
                                    foreach (SymbolData symbolobj in symbolList)
                                    {
                                        if (AskBidLastSymbolList.Contains(symbolobj.Symbol) && !symbolobj.Select)
                                        {
                                            AskBidLastSymbolList[symbolobj.Symbol].UnsubscribeSymbol();
                                            AskBidLastSymbolList.Remove(symbolobj.Symbol);
                                        }
                                        else if (!AskBidLastSymbolList.Contains(symbolobj.Symbol) && symbolobj.Select)
                                        {
                                            AskBidLastTickersControlViewModel Model = AskBidLastTickersControlViewModel.Create();
                                            Model.MktTickerType = MktTicker.TickerType;
                                            Model.AskValue = "-.--";
                                            Model.BidValue = "-.--";
                                            Model.LastValue = "-.--";
                                            Model.Symbol = symbolobj.Symbol;
                                            AskBidLastSymbolList.Add(Model);
                                        }
                                    }
                                    // The updated settings reach each row here, and
                                    // ApplyColorScheme runs only when IsColorChange is true.
                                    foreach (AskBidLastTickersControlViewModel mktTickers in AskBidLastSymbolList)
                                    {
                                        mktTickers.mkttickersettings = MktTicker;
                                        if (IsColorChange)
                                        {
                                            mktTickers.ApplyColorScheme();
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                });

            }
        }




        #endregion

        #region State Aware

        /// <summary>
        /// Gets the state of the tab
        /// </summary>
        /// <returns>Current state of the ViewModel as ExpandoObject</returns>
        public override ExpandoObject GetState()
        {
            // The base state is extended rather than replaced, so base fields and
            // TickerTypeParameter are restored together.
            dynamic state = base.GetState();
            state.TickerTypeParameter = TickerTypeParameter;
            return state;
        }

        /// <summary>
        /// Sets the state of the tab
        /// </summary>
        /// <param name="state">State of the tab to be restored</param>
        public override void SetState(ExpandoObject state)
        {
            // Reads back the value saved by GetState and then rebuilds the matching list, the same
            // way the parent-change path does.
            TickerTypeParameter = state.GetValue<string>("TickerTypeParameter");
            _logger.Info("{Class} : {Method}, Loading MktTicker window for {TickerTypeParameter}.", nameof(MktTickerViewModel), nameof(SetState), TickerTypeParameter);
            // The split matches SetTickerTypeData. The combined strings fill AskBidLastSymbolList,
            // and anything else, including a missing value, goes to SetDataToTicker.
            if (TickerTypeParameter == "Bid/Ask/Last" || TickerTypeParameter == "Ask/Bid/Last")
            {
                SetDataToAkBidLastTicker(TickerTypeParameter);
            }
            else
            {
                SetDataToTicker(TickerTypeParameter);
            }
            // The base state is applied after the rebuild is only queued, so it runs before the
            // rows themselves are created on the dispatcher.
            base.SetState(state);
        }
        #endregion
    }
}
