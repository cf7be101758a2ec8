using Client.Global.CustomCollections;
using Client.Global.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Collections.ObjectModel;
using system = System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Data.Messages;
using Client.UI.Interfaces;
using Client.UI.ViewModels.Complex;
using Client.UI.Messages;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UI.Strategies;
using Client.UI.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Linq;
using System.ComponentModel;
using System.Reactive.Linq;
using Client.MktLibBO.BusinessObjects;
using Client.LibBO.DTOs;
using Client.LibBO.Transactional;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using NLog;
using Client.Global;

namespace Client.UI.ViewModels.Complex {
    /// <summary>
    /// With the DevExpress POCO view model convention, virtual properties raise change
    /// notifications and methods named On&lt;Property&gt;Changed, such as OnParentViewModelChanged
    /// and OnIsModifyChanged, run when that property is assigned.
    /// </summary>
    [POCOViewModel]
    public class ComplexOrderQuickEntryViewModel : StateAwareViewModel, ISupportParentViewModel, ISupportWindowTitle, IOrderAwareViewModel, ITicketFontSetting, IQuoteAwareViewModel, IOptionChainData {
        #region Private Fields
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        #endregion

        #region Public Properties
        /// <summary>
        /// Fallback SELVATRO value, used when the ticket settings give none and re-applied whenever
        /// an account is chosen; it is also wrapped in DefaultSELVATROObj so that the combo can
        /// keep offering it.
        /// </summary>
        private readonly string DefaultSELVATRO = "294";
        /// <summary>
        /// Replaced by the options market watch parent's helper, so that both views share one
        /// ActiveStrategy; many edit handlers branch on whether that strategy is set.
        /// </summary>
        public virtual OptionStrategyFactory OptionStrategyFactory { get; set; } = new OptionStrategyFactory();
        /// <summary>
        /// Set only through SetSpreadType; it stays Custom while no strategy is active or while
        /// custom mode is locked.
        /// </summary>
        public virtual OptionStrategyType CurrentSpreadType { get; set; }
        /// <summary>
        /// When true, SetSpreadType lists a detected strategy but does not switch to it, so the
        /// user's Custom choice survives later edits.
        /// </summary>
        public virtual bool IsCustomModeLocked { get; set; }
        public virtual Guid UniqueId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Combo items for the spread type: either Custom alone, or Custom followed by one
        /// strategy; OnSpreadTypePopUpClose reads the strategy from index 1.
        /// </summary>
        public virtual ObservableCollection<OptionStrategyType> SpreadTypes { get; set; } = new ObservableCollection<OptionStrategyType>() { OptionStrategyType.Custom};
        public virtual OptionStrategyType? DetectedStrategy { get; set; }
        /// <summary>
        /// Turned on by CheckSpreadType only while custom mode is locked, and turned off by a
        /// delayed task three seconds later.
        /// </summary>
        public virtual bool DetectedStrategyIndicatorVisibility { get; set; }
        public virtual bool IsCustomLegAddButtonVisible { get; set; } = true;
        /// <summary>
        /// Chain rows for the underlying, each holding an expiry, a strike and put and call symbol
        /// data. Leg combos are filled from them, and SwapOptionLeg uses them to resolve a leg's
        /// symbols. The collection is cleared on a symbol change so that the chain can be loaded
        /// again.
        /// </summary>
        public virtual ObservableCollection<OptionChainData> AllOptionChainDataForCurrentSymbol { get; set; } = new ();
        public virtual ObservableCollection<string> AllPutAndCalls { get; set; } = new ObservableCollection<string>() { "Put", "Call" };
        /// <summary>
        /// Raised by OnMarketWatchDataSourceCompleteLoaded; the constructor attaches
        /// OnOptionChainDataLoaded, which replaces the chain and refreshes each leg's lists.
        /// </summary>
        public virtual EventHandler<List<OptionChainData>> OptionChainDataLoaded { get; set; }
        public virtual bool PopupDataFilled { get; set; }
        public virtual L1Quote InitData { get; set; } = new L1Quote();
        /// <summary>
        /// Single-element list wrapping the QuoteInfo created in the constructor, so the underlying
        /// quote can bind to a grid; code reads the underlying row through First().
        /// </summary>
        public virtual ObservableCollection<L1Quote> QuotesData { get; set; }
        /// <summary>
        /// The option legs. Each entry pairs a leg definition (LegInfo) with its live quote
        /// (OptionL1Data); adds, removes and resets unlock the package price and reprice it.
        /// </summary>
        public virtual ObservableCollection<ComplexOrder> OptionQuotesData { get; set; }
        public virtual ComplexLegData EquityLeg { get; set; }
        public virtual ComplexLegData OptionLeg { get; set; }
        /// <summary>
        /// Target row for the popup and for drops: a value equal to OptionQuotesData.Count means
        /// that a new leg is appended, and a smaller value addresses an existing row.
        /// </summary>
        public virtual int CurrentRow { get; set; } = -1;
        public virtual DateTime CurrentDate { get; set; } = DateTime.Today;
        public virtual ObservableCollection<ExpandoObject> OptionSides { get; set; }
        public virtual ObservableCollection<OrderSide> EquitySides { get; set; }
        public virtual OrderSide EquitySelectedSide { get; set; }
        public virtual ObservableCollection<ExpandoObject> DebitCredit { get; set; }
        public virtual BindableOEMessage OrderInfo { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual bool IsStockLegChecked { get; set; }
        public virtual IList<SymbolLookupDetail> MruList { get; set; }
        public virtual bool IsContractDropTargetShown { get; set; }
        public virtual bool IsDropAllowed { get; set; }
        public virtual bool IsL1EquityVisible { get; set; } = true;
        /// <summary>
        /// Package ask and bid, recomputed by AskBidPriceCalculator and zeroed on a symbol change;
        /// UpdatePackagePriceFromBidAsk copies one of them into the order price.
        /// </summary>
        public virtual decimal? PackageAsk { get; set; }
        public virtual decimal? PackageBid { get; set; }
        /// <summary>
        /// True once the user has fixed a price; price ticks then leave OrderInfo.Price alone,
        /// while collection changes and ClearFields unlock it again.
        /// </summary>
        public virtual bool IsPackPriceLocked { get; set; } = true;
        /// <summary>
        /// Holds one of "DB", "CR" or "EV", kept in step with OrderInfo.Side "1", "2" or "5" by
        /// OrderPriceChanged and UpdatePacakageSide.
        /// </summary>
        public virtual string PackageSide { get; set; } = "";
        /// <summary>
        /// The body returns null; CloseModfiy tests for null before it closes the window.
        /// </summary>
        public virtual ICurrentWindowService WindowService => null;
        public virtual ComplexTicketSettings ComplexTicketSettings { get; set; }
        /// <summary>
        /// Both settings are read through ComplexTicketSettings on every access, so they follow the
        /// instance that is assigned at that moment.
        /// </summary>
        public virtual TicketSettings TicketSettings => ComplexTicketSettings.TicketSettings;
        public virtual L1MarketDataSettings L1Mktdata => ComplexTicketSettings.MktDataSettings;
        public virtual FontSettings FontSettings { get; set; }
        public virtual string BaseTitle { get; set; }
        public virtual string WindowTitle { get; set; }
        public virtual bool IsConfirmationMessageboxAllowed { get; set; }
        /// <summary>
        /// Resolved from parent view models first; it is used for the leg-limit, leg-count and
        /// modification messages, and it is also passed to the order manager.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox { get; }
        /// <summary>
        /// The underlying quote. Setting its Symbol drives the subscription and reset logic in
        /// L1Quote_PropertyChanged, and an options market watch parent replaces it with its own
        /// quote object.
        /// </summary>
        public L1Quote QuoteInfo { get; set; }
        public virtual Order LibBOOrderInfo { get; set; }
        public virtual object cmbAccountSelected { get; set; }
        public virtual object SelectedRoute { get; set; }
        /// <summary>
        /// Starts with every account relation entry; SELVATROChangedAgainstAccount narrows it to
        /// the selected account's entries.
        /// </summary>
        public virtual ObservableCollection<ExpandoObject> SELVATRO { get; set; } = new ObservableCollection<ExpandoObject>(StaticData.Instance.CmbSelvatroAccountRelationWith.ToList());
        public virtual ObservableCollection<ExpandoObject> Routes { get; set; } = new ObservableCollection<ExpandoObject>();
        public virtual ObservableCollection<ExpandoObject> EquityRoutes { get; set; } = new ObservableCollection<ExpandoObject>();
        public virtual string InputMask { get; set; }= "###,##0";
        /// <summary>
        /// Replaced by SetInputPriceMask whenever the settings specify a known "nX" decimal format.
        /// </summary>
        public virtual string PriceInputMask { get; set; } = "###,##0.##";
        public virtual bool IsModify { get; set; }
        public virtual bool IsOpen { get; set; }
        public virtual bool IsFlyoutClosed { get; set; }
        public virtual bool IsShowOptionsChain { get; set; }
        public virtual bool IsCheckForOptionChainData { get; set; }
        public virtual bool IsWaitIndicatorVisible { get; set; }
        public string SymbolForChainData => OrderInfo?.Symbol;
        public virtual bool IsDisposeRequired { get; set; }
        public virtual bool CloseAfterSelection { get; set; }
        public virtual bool IsShowAdvancedOptions { get; set; }
        public virtual bool IsTicketDetach { get; set; }
        public virtual decimal RatioSum { get; set; }
        public virtual decimal QuantitySum { get; set; }
        /// <summary>
        /// Signed package price: legs with side "1" add their value and all other sides subtract
        /// it. OrderInfo.Price stores the absolute value, and the sign picks the side.
        /// </summary>
        public virtual decimal? PriceSum { get; set; }
        public virtual MyKeyGestures Sendkey { get; set; }
        public virtual MyKeyGestures Clearkey { get; set; }
        public virtual MyKeyGestures ModifyShortCut { get; set; }
        /// <summary>
        /// Upper bound for any leg quantity, computed as ratio × package quantity. For example, a
        /// ratio of 3 with a package quantity of 400000 gives 1200000, which is rejected.
        /// </summary>
        private const int MaxValue = 999999;
        /// <summary>
        /// Latest hint typed by the user; when it differs from _symbolSearching after a lookup
        /// ends, SearchSymbol runs again with it.
        /// </summary>
        private string _lastSymbolHint = "";
        private string _symbolSearching = "";
        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        /// <summary>
        /// Symbols subscribed during this session, newest first; ShowRecentSubscribedSymbols
        /// exposes this very list as MruList.
        /// </summary>
        private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new List<SymbolLookupDetail>();
        /// <summary>
        /// Previous equity ratio, restored by EquityLeg_CellChanged when a new ratio would push the
        /// equity quantity over MaxValue.
        /// </summary>
        private int _oldRatio;
        /// <summary>
        /// Latest record from the MER stream; its "Name" value forms the bracketed part of the
        /// window title.
        /// </summary>
        private ExpandoObject _merData;
        private IDisposable _merDataSubscription;
        private dynamic DefaultSELVATROObj;
        /// <summary>
        /// Keeps symbol lookups to one at a time; it is cleared in the lookup's continuation
        /// whether or not the lookup succeeded.
        /// </summary>
        private bool _isSearchInprogress;
        /// <summary>
        /// While true, RegisterSymbol returns the existing underlying quote instead of subscribing
        /// again; UnRegisterSymbol resets it.
        /// </summary>
        private bool _isL1Subscribed;
        private readonly object _lockL1 = new object();
        /// <summary>
        /// When set, Send returns without sending; it is cleared on a symbol change and in
        /// ClearFields.
        /// </summary>
        public virtual bool TableHasValidationError { get; set; }
        public virtual string TableValidationErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Limits offered strikes to multiples of 0.5. For example, 102.5 is kept, while 102.25 is
        /// dropped because 102.25 % 0.5 = 0.25.
        /// </summary>
        public virtual bool ShowStrikePxMultipleOfHalfOnly { get; set; }
        /// <summary>
        /// Suppresses UpdateSumAndPackageSide while a ticket is loaded in bulk, so that the
        /// imported price is not overwritten leg by leg.
        /// </summary>
        private bool IsPopulatingFields;

        #endregion

        #region Constructor
        /// <summary>
        /// Everything that ClearFields touches (OrderInfo, QuotesData, OptionQuotesData, EquityLeg,
        /// the settings) is created before Initialize runs, because Initialize calls ClearFields.
        /// </summary>
        public ComplexOrderQuickEntryViewModel() {

            Name = nameof(ComplexOrderQuickEntryViewModel);
            // The view model subscribes to its own event, so loading a chain always refreshes each
            // leg's strike, expiry and put/call lists.
            OptionChainDataLoaded += OnOptionChainDataLoaded;
            OrderInfo = new BindableOEMessage();
            QuoteInfo = new L1Quote();
            QuotesData = new ObservableCollection<L1Quote> {QuoteInfo};
            // Attached before any symbol is set, so the first symbol assignment already subscribes
            // market data and resets the legs.
            QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;
            MruList = new ObservableCollection<SymbolLookupDetail>();
            OptionQuotesData = new ObservableCollection<ComplexOrder>();
            // The handler is attached before any leg is added, so every later add, remove or reset
            // reprices the package.
            OptionQuotesData.CollectionChanged += OptionQuotesData_CollectionChanged;
            EquityLeg = new ComplexLegData();
            // The flag excludes this leg from option-leg counts and tells the equity leg apart
            // when legs are passed in lists.
            EquityLeg.IsEquityLeg = true;
            OptionLeg = new ComplexLegData();
            OptionSides = new ObservableCollection<ExpandoObject>();
            EquitySides = new ObservableCollection<OrderSide>();
            LoadOptionSides(OptionSides);
            LoadEquitySides(EquitySides);
            // Value and Name both hold the default, so lookups by either key (as in
            // SELVATROChangedAgainstAccount and ProcessSELVATROValue) find it.
            DefaultSELVATROObj = new ExpandoObject();
            DefaultSELVATROObj.Value = DefaultSELVATRO;
            DefaultSELVATROObj.Name = DefaultSELVATRO;
            ComplexTicketSettings = Managers.Settings.Instance.ComplexOrderTicketSettings;
            FontSettings = ComplexTicketSettings.WindowFontSettings;
            // Any settings change re-reads the confirmation flag, the font and the price mask,
            // whatever property changed.
            ComplexTicketSettings.PropertyChanged += OnComplexTicketSettings_PropertyChanged;
            IsConfirmationMessageboxAllowed = ComplexTicketSettings.IsConfirmationMessageboxAllowed;
            SetInputPriceMask(TicketSettings.PriceDecimalPlaces);
            // On dispatcher shutdown, the underlying and option-leg market data subscriptions are
            // released.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            // Registers for contract drag messages, which drive the drop-target state.
            ListenToMessages();
            Initialize();
        }

        /// <summary>
        /// Empty or blank hints are ignored. If the user types "AA" and then "AAP" while the "AA"
        /// lookup is running, the first continuation stores the "AA" matches and clears the busy
        /// flag. The second continuation then sees that the hints differ and searches again for
        /// "AAP".
        /// </summary>
        public void SearchSymbol(string symbolHint) {
            if (symbolHint == null || symbolHint.Trim() == "") return;
            _lastSymbolHint = symbolHint.Trim();
            if (!_isSearchInprogress) {
                _isSearchInprogress = true;
                _symbolSearching = _lastSymbolHint;
                _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching)
                    .ContinueWith(tsk => {
                        // Only a completed lookup replaces MruList; after a fault or cancellation
                        // the old list stays, but the busy flag is still cleared.
                        if (tsk.Status == TaskStatus.RanToCompletion)
                            MruList = tsk.Result;
                        _isSearchInprogress = false;
                    }).ContinueWith(tsk => {
                        // Runs after the flag is cleared, so the recursive call can start a new
                        // lookup.
                        if (_lastSymbolHint != _symbolSearching)
                            SearchSymbol(_lastSymbolHint);
                    });
            }
        }

        /// <summary>
        /// Setting QuoteInfo.Symbol fires L1Quote_PropertyChanged, which resubscribes market data
        /// and clears the legs; the argument must not be null because Trim is called directly.
        /// </summary>
        public void SearchSymbolChosen(string symbol) {
            QuoteInfo.Symbol = symbol.Trim();
        }

        public void ShowRecentSubscribedSymbols() {
            MruList = _recentSubscribedSymbolsList;
        }

        /// <summary>
        /// Each parent capability is tested separately, so one parent can match several branches.
        /// Open-ticket fields are applied first, and state registration, populate wiring and
        /// market-watch sharing follow.
        /// </summary>
        protected virtual void OnParentViewModelChanged() {
            _logger.Info("{Class} : {Method}, Loading ComplexQuickEntry window.", nameof(ComplexOrderQuickEntryViewModel), nameof(OnParentViewModelChanged));
            if (ParentViewModel == null)
                return;
            if (ParentViewModel is ISupportOpenTicketCommand ots) {
                _logger.Info("{Class} : {Method}, Setting fields from OpenTicketCommand parameter.", nameof(ComplexOrderQuickEntryViewModel), nameof(OnParentViewModelChanged));
                SetOpenTicketCommandField(ots.OpenTicketCommandDetails);

                // For a new order, the chain is dropped and a reload is requested; a modify ticket
                // keeps the chain it already has.
                if (!IsModify) {
                    AllOptionChainDataForCurrentSymbol?.Clear();
                    // Ensure data is reloaded after any permission error.
                    IsCheckForOptionChainData = true;
                }
            }

            if (ParentViewModel is IStateInfoHolder sih) {
                // Lets the parent persist and restore this ticket through GetState and SetState.
                sih.RegisterState(this);
            }

            if (ParentViewModel is ISupportTicketPopulate) {
                // With the equity quote panel hidden, symbol changes no longer resubscribe in
                // L1Quote_PropertyChanged, and ClearFields keeps OrderInfo.Symbol.
                IsL1EquityVisible = false;
                if (ParentViewModel is INotifyPropertyChanged npc) {
                    // TicketOperation and ShowStrikePxMultipleOfHalfOnly changes on the parent are
                    // handled by _NotifyProperty_PropertyChanged.
                    npc.PropertyChanged += _NotifyProperty_PropertyChanged;
                }
            }

            // The market watch and this ticket then share the strategy helper, the underlying
            // quote and the leg collection. Strategy activation and deactivation on the market
            // watch rebuild or clear the legs here, and the manual add-leg button is hidden.
            if (ParentViewModel is OptionsMarketWatchViewModel omv) {
                OptionStrategyFactory = omv.OptionStrategyHelper;
                QuoteInfo = omv.QuoteInfo;
                QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;
                omv.OptionQuotesData = OptionQuotesData;
                omv.OptionQuotesData.CollectionChanged += omv.OptionQuotesData_CollectionChanged;
                QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;
                omv.ActivateStrategy += OnActivateStrategy;
                omv.DeActivateStrategy += OnDeActivateStrategy;
                omv.OnDataSourceCompleteLoaded += OnMarketWatchDataSourceCompleteLoaded;
                IsCustomLegAddButtonVisible = false;
                QuoteInfo = omv.QuoteInfo;
                if (QuoteInfo != null)
                    QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;
                ShowStrikePxMultipleOfHalfOnly = omv.ShowStrikePxMultipleOfHalfOnly;
            }
        }

        /// <summary>
        /// Copies the parent's full chain into a new list and raises OptionChainDataLoaded; the
        /// half-strike setting is refreshed first so that the strike filter in the handler uses the
        /// parent's current value.
        /// </summary>
        private void OnMarketWatchDataSourceCompleteLoaded(object sender, EventArgs e) {
            var ticketWindowViewModel = ParentViewModel as OptionsMarketWatchViewModel;
            if (ticketWindowViewModel != null && ticketWindowViewModel.DataSourceComplete != null) {
                ShowStrikePxMultipleOfHalfOnly = ticketWindowViewModel.ShowStrikePxMultipleOfHalfOnly;
                OptionChainDataLoaded?.Invoke(this, new List<OptionChainData>(ticketWindowViewModel.DataSourceComplete));
            }
        }

        /// <summary>
        /// The chain is replaced as a whole. Each leg's strikes here come from every expiry; the
        /// expiry and strike popups later narrow them to distinct dates and to the leg's own
        /// expiry.
        /// </summary>
        private void OnOptionChainDataLoaded(object sender, List<OptionChainData> data) {
            AllOptionChainDataForCurrentSymbol = new ObservableCollection<OptionChainData>(data);
            foreach (var order in OptionQuotesData) {
                order.LegInfo.AllStrikes = new ObservableCollection<decimal>(AllOptionChainDataForCurrentSymbol
                    .Where(x => !ShowStrikePxMultipleOfHalfOnly ||
                                x.StrikePrice % 0.5m == 0).Select(x => x.StrikePrice));
                order.LegInfo.AllExpiries = new ObservableCollection<DateTime>(AllOptionChainDataForCurrentSymbol.Select(x => x.Expiry));
                order.LegInfo.AllPutAndCalls = new ObservableCollection<string>(AllPutAndCalls);
            }
        }

        /// <summary>
        /// Reacts only to a populating parent. AddOptionLeg appends or merges a leg when population
        /// is on, and SymbolChanged resets the ticket to the parent's symbol.
        /// </summary>
        private void _NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (ParentViewModel is ISupportTicketPopulate populate) {
                if (e.PropertyName == "TicketOperation") {
                    switch (populate.TicketOperation) {
                        case ENTicketOperations.AddOptionLeg: {
                            if (populate.IsPopulateTicket) {
                                // Setting Option Contract based on the data received
                                if (populate.TicketData is OptionSymbolData optionData) {
                                    // No chain row is passed; the leg is built entirely from the
                                    // option symbol data.
                                    SetOptionContract(null, optionData);
                                }
                            }
                            break;
                        }
                        case ENTicketOperations.SymbolChanged: {
                            // clean up everything
                            ClearFields();
                            // ClearFields runs first because it unsubscribes and clears the legs
                            // of the old symbol; a null parent symbol becomes "".
                            OrderInfo.Symbol = OrderInfo.UnderlyingSymbol = OrderInfo.OptionSymbol = populate.TicketSymbol ?? "";
                            break;
                        }
                    }
                }
                if (e.PropertyName == "ShowStrikePxMultipleOfHalfOnly") {
                    ShowStrikePxMultipleOfHalfOnly = populate.ShowStrikePxMultipleOfHalfOnly;
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Key gestures are read before ClearFields, and the message is marked as a new complex
        /// order afterwards.
        /// </summary>
        private void Initialize() {
            _logger.Info("{Class} : {Method}, Initializing Data.", nameof(ComplexOrderQuickEntryViewModel), nameof(Initialize));
            Sendkey = ComplexTicketSettings.Sendkey;
            Clearkey = ComplexTicketSettings.ClearFieldskey;
            ClearFields();
            OrderInfo.MessageTag = MessageTag.CreateComplexOrder;
            OrderInfo.SubMessageTag = SubMessageTag.None;
        }

        /// <summary>
        /// IsPopulatingFields stays true until every field is set, so UpdateSumAndPackageSide does
        /// nothing while legs are added; the single recalculation at the end uses the imported side
        /// and price.
        /// </summary>
        private void SetOpenTicketCommandField(OpenTicketCommandDetails openTicketCommandDetails) {
            if (openTicketCommandDetails == null) return;
            IsPopulatingFields = true;
            // Null fields in the command keep the ticket's current value; the same rule holds for
            // account, route, TIF, order type and the other fields below.
            OrderInfo.Symbol = openTicketCommandDetails.Symbol ?? OrderInfo.Symbol;
            if (!string.IsNullOrEmpty(OrderInfo.Symbol)) {
                _recentSubscribedSymbolsList.Insert(
                    0, item: new SymbolLookupDetail {
                        SymbolTitle = OrderInfo.Symbol
                    });
                // This may already subscribe the underlying through L1Quote_PropertyChanged, in
                // which case the _isL1Subscribed check below skips a second registration.
                SearchSymbolChosen(OrderInfo.Symbol);
            }

            if (!_isL1Subscribed) {
                QuotesData.First().Quote = RegisterSymbol(OrderInfo.Symbol);
            }
            foreach (var x in openTicketCommandDetails.ComplexLegs) {
                if (x.IsEquityLeg) {
                    // The command's equity leg object is used as it is, and the stock leg box is
                    // checked to match.
                    EquityLeg = x;
                    EquityLeg.IsEquityLeg = true;
                    IsStockLegChecked = true;
                }
                else {
                    // Option legs arrive with "0" for a put and any other value for a call, and
                    // they are converted to the "Put"/"Call" text used by the grid.
                    x.PutOrCall = x.PutOrCall == "0" ? "Put" : "Call";
                    // Seeds the combos with the leg's own strike and expiry so that the editors
                    // can display them before any chain is loaded.
                    if (x.AllStrikes.Count == 0) x.AllStrikes.Add(x.StrikePrice);
                    if (x.AllExpiries.Count == 0) x.AllExpiries.Add(x.ExpiryDate);
                    // After the conversion, the first character is 'P' or 'C', so the description
                    // ends in PUT or CALL.
                    x.OptionDesc = CreateDescription(x.OptionSymbol, x.ExpiryDate, x.StrikePrice, x.PutOrCall[0]);
                    ComplexOrder data = new() { LegInfo = x };
                    data.OptionL1Data = RegisterSymbolForL1OptionMarketData(x.Symbol, x.OSISymbol);
                    if (data.OptionL1Data != null) {
                        data.OptionL1Data.PropertyChanged += OptionL1Data_PropertyChanged;
                    }
                    OptionQuotesData.Add(data);
                }

                // Runs once per leg, so the package bid and ask reflect all legs after the last
                // pass.
                AskBidPriceCalculator();
            }
            OrderInfo.CompleteQty = openTicketCommandDetails.CompleteQty ?? 0;
            OrderInfo.Price = Convert.ToDecimal(openTicketCommandDetails.Price ?? 0);
            OrderInfo.Side = openTicketCommandDetails.Side ?? OrderInfo.Side;
            // A sell side ("2") flips the sign so that OrderPriceChanged keeps that side. For
            // example, side "2" with 1.25 gives -1.25, which yields "2" and "CR"; a price of 0
            // yields "5" and "EV"; any other side with 1.25 yields "1" and "DB".
            OrderPriceChanged(OrderInfo.Side == "2" ? -1 * OrderInfo.Price.GetValueOrDefault() : OrderInfo.Price.GetValueOrDefault());
            OrderInfo.Account = openTicketCommandDetails.Account ?? OrderInfo.Account;
            OrderInfo.CommType = openTicketCommandDetails.CommType ?? OrderInfo.CommType;
            OrderInfo.Destination = openTicketCommandDetails.Destination ?? OrderInfo.Destination;
            OrderInfo.TimeInForce = openTicketCommandDetails.TimeInForce ?? OrderInfo.TimeInForce;
            OrderInfo.OrdType = openTicketCommandDetails.OrderType ?? OrderInfo.OrdType;
            // The value is converted to an integer code point and then to a one-character string;
            // for example, 48 becomes "0".
            OrderInfo.CustomerOrFirm = Char.ConvertFromUtf32(Convert.ToInt32(openTicketCommandDetails.CustomerOrFirm));
            OrderInfo.CoveredOrUncovered = Char.ConvertFromUtf32(Convert.ToInt32(openTicketCommandDetails.CoveredOrUncovered));
            OrderInfo.ExecBroker = openTicketCommandDetails.ExecBroker ?? OrderInfo.ExecBroker;
            OrderInfo.Selvatro = openTicketCommandDetails.Selvatro ?? OrderInfo.Selvatro;
            // Strategy detection runs once all legs are present.
            CheckSpreadType();
            IsModify = openTicketCommandDetails.IsModify ?? IsModify;
            if (IsModify) {
                OrderInfo.QOrderID = openTicketCommandDetails.OrderID ?? OrderInfo.QOrderID;
                 // The original order is kept so that CheckOrderModified can compare quantity and
                 // price before a replace is sent.
                 if (openTicketCommandDetails.UnderlyingObject is Order order) {
                    LibBOOrderInfo = order;
                 }
            }

            // An even package (side "5" with price 0) is passed as IsEvenComplex, so the final
            // recalculation does not rebuild the price from leg mids.
            var packageFlag = OrderInfo.Side == "5" && OrderInfo.Price == 0;
            IsPopulatingFields = false;
            UpdateSumAndPackageSide(packageFlag);
        }

        /// <summary>
        /// POCO change callback. Entering modify switches the message to a replace, reruns field
        /// validation on the order and on each leg for the current account, and reloads routes if
        /// the stored destination is not in the current list.
        /// </summary>
        public void OnIsModifyChanged() {
            if (IsModify) {
                OrderInfo.MessageTag = MessageTag.OrderControlComplex;
                OrderInfo.SubMessageTag = SubMessageTag.ReplaceComplexOrder;
                IDictionary<string, object> dic = new ExpandoObject();
                UIHelper.ValidateFeildsAndFillData(ref dic, BindableOEMessage.properties, OrderInfo, false, decimal.Zero, false, false, true);
                foreach (var item in OptionQuotesData.Select(x => x.LegInfo).ToList()) {
                    UIHelper.ValidateComplexFields(ComplexLegData.properties, item, OrderInfo.Account, item.IsEquityLeg);
                }

                ModifyShortCut = TicketSettings.ModifyOrder;

                // Routes are rebuilt only when the order's destination is missing from Routes and
                // the account exists, using the account's "Booth" value (or "" when the entry is
                // null).
                if (!Routes.Any(k => k.GetValue<string>("Value") == OrderInfo.Destination) &&
                    StaticData.Instance.CmbAccounts.Contains(OrderInfo.Account)) {
                    var r = StaticData.Instance.CmbAccounts[OrderInfo.Account];
                    Routes.Clear();
                    EquityRoutes.Clear();
                    Routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account, DestinationType.Complex, r != null ? r.GetValue<string>("Booth") : ""));
                    EquityRoutes.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account, DestinationType.Equity, r != null ? r.GetValue<string>("Booth") : ""));
                }
            }
            else {
                OrderInfo.MessageTag = MessageTag.CreateComplexOrder;
                OrderInfo.SubMessageTag = SubMessageTag.None;
            }
        }

        /// <summary>
        /// Fires for any settings property, so all three derived values are refreshed each time.
        /// </summary>
        private void OnComplexTicketSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            IsConfirmationMessageboxAllowed = ComplexTicketSettings.IsConfirmationMessageboxAllowed;
            FontSettings = ComplexTicketSettings.WindowFontSettings;
            SetInputPriceMask(TicketSettings.PriceDecimalPlaces);
        }

        /// <summary>
        /// A Symbol change resets and resubscribes the ticket when the equity panel is shown; an
        /// Ask or Bid change reprices the equity leg and the package.
        /// </summary>
        private void L1Quote_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(L1Quote.Symbol)) {
                // Package prices and table errors from the previous symbol are no longer valid.
                PackageBid = PackageAsk = 0;
                UpdateSumAndPackageSide(false, true);
                TableHasValidationError = false;
                TableValidationErrorMessage = string.Empty;
                // With the panel hidden, a symbol change falls through to the Ask/Bid test below,
                // which does not match Symbol, so nothing further happens.
                if (IsL1EquityVisible) {
                    EquityLeg.Price = 0;
                    if (!string.IsNullOrEmpty(QuotesData.First().Quote?.OMSSymbol)) {
                        // The old underlying subscription and every leg subscription are released
                        // before the legs are cleared, because the legs belong to the previous
                        // underlying.
                        UnRegisterSymbol(QuotesData.First().Quote?.OMSSymbol);
                        QuotesData.First().Quote = new L1QuoteData();
                        UnsubscribeComplexLegOptions();
                        OptionQuotesData.Clear();
                    }

                    string symbol = QuotesData.First().Symbol;
                    // OrderInfo keeps the same value as its symbol, underlying symbol and option
                    // symbol.
                    OrderInfo.Symbol = OrderInfo.UnderlyingSymbol = OrderInfo.OptionSymbol = symbol;
                    if (!string.IsNullOrEmpty(symbol)) {
                        QuotesData.First().Quote = RegisterSymbol(symbol);
                        // The symbol is added to the recent list only if it is not there already,
                        // so repeated switching does not add duplicates.
                        if (!string.IsNullOrEmpty(symbol) &&
                            _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == symbol) == null) {
                            _recentSubscribedSymbolsList.Insert(
                                0, item: new SymbolLookupDetail {
                                    SymbolTitle = symbol
                                });
                        }

                        SetWindowTitleWithHaltReason();
                        // Only a new order in a ticket window reloads the chain here; other
                        // parents supply their chain through OnOptionChainDataLoaded.
                        if (!IsModify && ParentViewModel is ComplexOrderTicketWindowViewModel) {
                            AllOptionChainDataForCurrentSymbol?.Clear();
                            // Ensure data is reloaded after any permission error.
                            IsCheckForOptionChainData = true;
                        }
                    }
                    else {
                        // Clearing the symbol also resets the window title to the parent's base
                        // title.
                        QuoteInfo.Symbol = string.Empty;
                        SetWindowTitle(null);
                    }

                    // Closes the chain popup and skips the price handling below, since quotes for
                    // the new symbol have not arrived yet.
                    IsOpen = false;
                    return;
                }
            }
            // Reached for underlying ticks only while the equity leg has a side.
            if (!string.IsNullOrEmpty(EquityLeg.Side) && e.PropertyName is nameof(L1Quote.Ask) or nameof(L1Quote.Bid)) {
                if (!IsModify) //Don't update the price if its modify window
                {
                    // PriceUpdated is true, so a locked package price is left as it is and only
                    // the equity leg price moves.
                    UpdateEquityLegPrice();
                    UpdateSumAndPackageSide(false, true);
                }
                AskBidPriceCalculator();
            }
        }

        /// <summary>
        /// Returns null when both symbols are empty. When the leg's symbol equals the ticket's
        /// underlying symbol, the provider extension is called on an empty string instead;
        /// UnRegisterOptionSymbol applies the same rule, so subscribe and unsubscribe calls match.
        /// </summary>
        private L1QuoteData RegisterSymbolForL1OptionMarketData(string ActivSymbol, string OSISymbol) {
            if (!string.IsNullOrEmpty(ActivSymbol) || !string.IsNullOrEmpty(OSISymbol)) {
                if (ActivSymbol == OrderInfo?.Symbol) {
                    return string.Empty.GetOptionL1QuoteDataFromProvider<L1QuoteData>(OSISymbol, StaticData.Instance.MarketDataAggrementsAccepted);
                }
                return ActivSymbol.GetOptionL1QuoteDataFromProvider<L1QuoteData>(OSISymbol, StaticData.Instance.MarketDataAggrementsAccepted);
            }
            return null;
        }

        /// <summary>
        /// With compareSide, a leg counts as a duplicate when its description matches and either
        /// the side code is equal or the existing leg is a closing side and the new one is the
        /// opening side of the same direction ("1C" with "1O", "2C" with "2O"). Without
        /// compareSide, the description alone decides. The CurrentRow leg is tested before all
        /// legs.
        /// </summary>
        private bool CheckDuplicateLeg(string optionDesc,string sideOpenClose, bool compareSide = true) {
            if (compareSide && CurrentRow > 0 && CurrentRow < OptionQuotesData.Count
                && OptionQuotesData[CurrentRow]?.LegInfo?.OptionDesc == optionDesc
                && (OptionQuotesData[CurrentRow]?.LegInfo?.SideOpenClose == sideOpenClose || 
                    OptionQuotesData[CurrentRow]?.LegInfo?.SideOpenClose == "1C" && sideOpenClose == "1O" ||
                    OptionQuotesData[CurrentRow]?.LegInfo?.SideOpenClose == "2C" && sideOpenClose == "2O")) {

                return true;
            }

            if (!compareSide && CurrentRow > 0 && CurrentRow < OptionQuotesData.Count
                && OptionQuotesData[CurrentRow]?.LegInfo?.OptionDesc == optionDesc) {
                return true;
            }

            if (compareSide && OptionQuotesData.Any(x => x.LegInfo?.OptionDesc == optionDesc &&
                (x.LegInfo?.SideOpenClose == sideOpenClose ||
                x.LegInfo?.SideOpenClose == "1C" && sideOpenClose == "1O" ||
                x.LegInfo?.SideOpenClose == "2C" && sideOpenClose == "2O"))) {
                return true;
            }

            if (!compareSide && OptionQuotesData.Any(x => x.LegInfo?.OptionDesc == optionDesc)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges into an existing leg with the same description, or appends a new leg if the limit
        /// allows, and then reruns ratios, price, spread detection and bid/ask.
        /// </summary>
        public void SetOptionContract(OptionChainData? OptChainData, OptionSymbolData? OptSymbolData) {
            if (OptSymbolData == null) return;
            // CurrentRow is placed at the end, so a non-duplicate contract takes the append
            // branch.
            CurrentRow = OptionQuotesData.Count;
            string optionDesc = CreateDescription(OptSymbolData.OptionSymbol, OptSymbolData.Expiry, OptSymbolData.StrikePrice, OptSymbolData.PutOrCall);
            // The duplicate test ignores side here, so the same contract on an opposite side is
            // merged instead of being added as a second leg.
            if (CheckDuplicateLeg(optionDesc, OptSymbolData.SideOpenClose, false)) {
                var order = OptionQuotesData.First(x => x.LegInfo?.OptionDesc == optionDesc);
                bool isLegBalanced = true;
                // Side reconciliation: a closing leg receiving its own opening side is left alone.
                // Otherwise a new non-empty side is balanced only if the leg has no side yet; a
                // new empty side adopts the leg's side.
                if (order.LegInfo.SideOpenClose != OptSymbolData.SideOpenClose) {
                    if (order.LegInfo.SideOpenClose == "1C" && OptSymbolData.SideOpenClose == "1O" ||
                    order.LegInfo.SideOpenClose == "2C" && OptSymbolData.SideOpenClose == "2O") {
                    } else if(!string.IsNullOrEmpty(OptSymbolData.SideOpenClose)) {
                        isLegBalanced = string.IsNullOrEmpty(order.LegInfo.SideOpenClose);
                        // An opposite side reduces the quantity by one increment while more than
                        // one increment remains, and otherwise takes over the leg's side. For
                        // example, leg "1O" with quantity 3, increment 1 and new side "2O" gives
                        // quantity 2; with quantity 1 the leg becomes "2O" with quantity 1.
                        if (!isLegBalanced && order.LegInfo.Quantity - (decimal)(int)TicketSettings.QtyIncrement > 0)
                            order.LegInfo.Quantity -= (decimal)(int)TicketSettings.QtyIncrement;
                        else
                        order.LegInfo.SideOpenClose = OptSymbolData.SideOpenClose;
                    } else {
                        OptSymbolData.SideOpenClose = order.LegInfo.SideOpenClose;
                    }
                }

                // The non-short-circuit & evaluates both operands; the quantity rises only for a
                // balanced, same-side duplicate. For example, leg "1O" with quantity 1 and new
                // "1O" gives quantity 2. The (int) cast drops any fraction of the increment.
                if (CheckDuplicateLeg(optionDesc, OptSymbolData.SideOpenClose) & isLegBalanced)
                    order.LegInfo.Quantity += (decimal)(int)TicketSettings.QtyIncrement;
            }
            else if (CurrentRow == OptionQuotesData.Count) {
                // Enforces the leg limit and shows the limit message on failure; on success it
                // sets CurrentRow to the end again.
                if (!ValidateOnAddLeg()) return;
                var leg = new ComplexLegData {
                    Symbol = OptSymbolData.Symbol,
                    OSISymbol = OptSymbolData.OSISymbol,
                    PutOrCall = OptSymbolData.PutOrCall is '0' or 'P' ? "Put" : "Call",
                    OptionSymbol = OptSymbolData.OptionSymbol,
                    ExpiryDate = OptSymbolData.Expiry,
                    StrikePrice = OptSymbolData.StrikePrice,
                    OptionDesc = optionDesc,
                    Quantity = (decimal)(int)TicketSettings.QtyIncrement,
                    SideOpenClose = OptSymbolData.SideOpenClose
                };
                OptionQuotesData.Add(new ComplexOrder { LegInfo = leg });
                // A fourth option leg leaves no room for an empty stock leg, so the stock box is
                // unchecked to keep the total at four.
                if (OptionQuotesData.Count == 4 && IsStockLegChecked && !CheckEquityLeg()) {
                    IsStockLegChecked = false;
                }
                // CurrentRow equals the old count, so it indexes the leg just appended.
                OptionQuotesData[CurrentRow].OptionL1Data = RegisterSymbolForL1OptionMarketData(OptSymbolData.Symbol, OptSymbolData.OSISymbol);
                if (OptionQuotesData[CurrentRow].OptionL1Data != null)
                    OptionQuotesData[CurrentRow].OptionL1Data.PropertyChanged += OptionL1Data_PropertyChanged;
                SetExpiriesAndPutCalls(OptionQuotesData[CurrentRow]);
                SetStrikesForExpiry(OptionQuotesData[CurrentRow]);
            }
            else if (OptionQuotesData.Count > CurrentRow) {
                // When CurrentRow addresses an existing row, that row's quote handler and
                // subscription are released.
                if (OptionQuotesData[CurrentRow].OptionL1Data != null)
                    OptionQuotesData[CurrentRow].OptionL1Data.PropertyChanged -= OptionL1Data_PropertyChanged;
                UnRegisterOptionSymbol(OptionQuotesData[CurrentRow].LegInfo.Symbol, OptionQuotesData[CurrentRow].LegInfo.OSISymbol);
            }

            CalculateGCDAndUpdateRatio();
            UpdateSumAndPackageSide();
            CheckSpreadType();
            AskBidPriceCalculator();
        }

        /// <summary>
        /// Empty symbols are skipped; otherwise it uses the same empty-string rule for the
        /// underlying as RegisterSymbolForL1OptionMarketData.
        /// </summary>
        private void UnRegisterOptionSymbol(string symbol, string osiSymbol) {
            if (!string.IsNullOrEmpty(symbol)) {
                if (symbol == OrderInfo?.Symbol) {
                    string.Empty.UnSubscribeOptionL1QuoteDataFromProvider(osiSymbol, StaticData.Instance.MarketDataAggrementsAccepted);
                }
                else {
                    symbol.UnSubscribeOptionL1QuoteDataFromProvider(osiSymbol, StaticData.Instance.MarketDataAggrementsAccepted);
                }
            }
        }

        /// <summary>
        /// Also drops the MER subscription and cached record and clears _isL1Subscribed, so the
        /// next RegisterSymbol subscribes again.
        /// </summary>
        private void UnRegisterSymbol(string symbol) {
            _merDataSubscription?.Dispose();
            _merDataSubscription = null;
            _merData = null;
            symbol.UnSubscribeL1QuoteDataFromProvider(StaticData.Instance.MarketDataAggrementsAccepted);
            _isL1Subscribed = false;
        }
        /// <summary>
        /// Under _lockL1, a second call returns the existing quote. The MER stream is subscribed
        /// anew and refreshes the title on each non-null record. If the provider gives no quote,
        /// null is returned and the flag stays false, so a later call retries.
        /// </summary>
        private L1QuoteData RegisterSymbol(string symbol) {
            lock (_lockL1) {
                if (_isL1Subscribed) {
                    return QuotesData.First().Quote;
                }
                _isL1Subscribed = false;
                _merDataSubscription?.Dispose();
                _merDataSubscription = symbol.GetMERDataFromProvider<IObservable<ExpandoObject>>(StaticData.Instance.MarketDataAggrementsAccepted)
                    .Subscribe(
                        MERData => {
                            if (MERData == null)
                                return;

                            _merData = MERData;
                            SetWindowTitleWithHaltReason();
                        });

                L1QuoteData quote = symbol.GetL1QuoteDataFromProvider<L1QuoteData>(StaticData.Instance.MarketDataAggrementsAccepted);
                if (quote == null)
                    return null;

                _isL1Subscribed = true;
                return quote;
            }
        }

        /// <summary>
        /// Unsubscribes to Options L1 Updates
        /// </summary>
        private void UnsubscribeComplexLegOptions() {
            for (int i = 0; i < OptionQuotesData.Count; i++) {
                if (OptionQuotesData[i].LegInfo.IsContractAvailable && OptionQuotesData[i].OptionL1Data != null) {
                    if (OptionQuotesData[i].OptionL1Data != null)
                        OptionQuotesData[i].OptionL1Data.PropertyChanged -= OptionL1Data_PropertyChanged;
                    UnRegisterOptionSymbol(OptionQuotesData[i].LegInfo.Symbol, OptionQuotesData[i].LegInfo.OSISymbol);

                }
            }
        }

        /// <summary>
        /// Subscribes to Options L1 Updates
        /// </summary>
        private void SubscribePropertyChangeComplexLegOptions() {
            for (int i = 0; i < OptionQuotesData.Count; i++) {
                if (OptionQuotesData[i].OptionL1Data != null) {
                    OptionQuotesData[i].OptionL1Data.PropertyChanged += OptionL1Data_PropertyChanged;
                }
                AskBidPriceCalculator();
            }
        }

        /// <summary>
        /// Ask and Bid ticks reprice with PriceUpdated set, so a locked package price stays; bid
        /// and ask are always refreshed.
        /// </summary>
        private void OptionL1Data_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(L1QuoteData.Ask):
                    UpdateSumAndPackageSide(false, true);
                    AskBidPriceCalculator();
                    break;
                case nameof(L1QuoteData.Bid):
                    UpdateSumAndPackageSide(false, true);
                    AskBidPriceCalculator();
                    break;
            }
        }

        /// <summary>
        /// The complex ticket window must be allowed; inside the options market watch, order
        /// creation must also be permitted there.
        /// </summary>
        public bool IsComplexOperationsAllowed() {
            if (!PackageManager.Instance.CheckIsWindowAllowed("ComplexTicketWindow"))
                return false;
            if ((ParentViewModel is OptionsMarketWatchViewModel) &&
                !PackageManager.Instance.WindowPermissionIsEnable("OptionsMarketWatchWindow",
                    nameof(IPermissionWindowProperties.IsOrderCreationAllowed)))
                return false;
            return true;
        }

        /// <summary>
        /// An active strategy is deactivated first, and if that is refused nothing is cleared.
        /// Without permission, nothing is reset either. Price and quantity are reset even in modify
        /// mode; everything else only for a new order.
        /// </summary>
        public void ClearFields() {
            if (OptionStrategyFactory?.ActiveStrategy != null)
                if (!OptionStrategyFactory.DeActivateStrategy(false)) return;

            IsCustomModeLocked = false;
            _logger.Info("{Class} : {Method}, Clear the inserted values.", nameof(ComplexOrderQuickEntryViewModel), nameof(ClearFields));
            if (!IsComplexOperationsAllowed())
                return;
            OrderInfo.Price = 0;
            OrderInfo.CompleteQty = (decimal)TicketSettings.DefaultQty;
            if (!IsModify) {
                // The underlying is released only when this ticket owns the equity panel; setting
                // QuoteInfo.Symbol to "" then runs the empty-symbol path of
                // L1Quote_PropertyChanged.
                if (!string.IsNullOrEmpty(OrderInfo.Symbol) && IsL1EquityVisible) {
                    UnRegisterSymbol(OrderInfo.Symbol);
                    QuotesData.First().Quote = new L1QuoteData();
                    QuoteInfo.Symbol = "";
                    SetWindowTitle(null);
                }

                // Subscriptions are released before Clear, while the legs can still be reached.
                UnsubscribeComplexLegOptions();
                OptionQuotesData.Clear();

                #region Reinitalize the fields to its default values

                OrderInfo.CompleteQty = (decimal)TicketSettings.DefaultQty;
                OrderInfo.Price = 0;
                if (IsL1EquityVisible)
                    OrderInfo.Symbol = "";
                OrderInfo.CommType = "\0";
                // The order type comes from the settings; without one, it falls back to "2" when
                // the order type list contains it, and to empty otherwise. TIF and CustomerOrFirm
                // below follow the same pattern with "0".
                OrderInfo.OrdType = string.IsNullOrEmpty(TicketSettings.DefaultOrdType)
                    ? StaticData.Instance.CmbOptionOrderTypes.Contains("2")
                        ? "2"
                        : string.Empty
                    : TicketSettings.DefaultOrdType;
                OrderInfo.ExecBroker = "";
                OrderInfo.TimeInForce = string.IsNullOrEmpty(TicketSettings.DefaultTIF)
                    ? StaticData.Instance.CmbTIF.Contains("0")
                        ? "0"
                        : string.Empty
                    : TicketSettings.DefaultTIF;
                OrderInfo.Destination = TicketSettings.DefaultRoute;
                OrderInfo.Account = TicketSettings.DefaultAccount;
                OrderInfo.CoveredOrUncovered = TicketSettings.DefaultCovUncov;
                OrderInfo.CustomerOrFirm = string.IsNullOrEmpty(TicketSettings.DefaultCustFirm)
                    ? StaticData.Instance.CmbCustomerOrFirm.Contains("0") ? "0" : string.Empty
                    : TicketSettings.DefaultCustFirm;
                // When the settings have no SELVATRO value, DefaultSELVATRO is used.
                OrderInfo.Selvatro = string.IsNullOrEmpty(TicketSettings.DefaultSELVATRO)
                    ? DefaultSELVATRO
                    : TicketSettings.DefaultSELVATRO;
                OrderInfo.Side = "";
                ClearOptionsField();
                IsOpen = false;
                ClearEquityField();

                // Unlocking lets the recalculation below run; with no option legs the sum is 0, so
                // OrderPriceChanged sets side "5" and "EV".
                IsPackPriceLocked = false;
                PackageAsk = 0;
                PackageBid = 0;
                TableHasValidationError = false;
                TableValidationErrorMessage = string.Empty;
                UpdateSumAndPackageSide();
                // With no argument, the spread is reset to Custom with no active strategy.
                SetSpreadType();
                #endregion
            }
        }
        /// <summary>
        /// Resets the popup editor, not any leg in the grid.
        /// </summary>
        public  void ClearOptionsField() {
            OptionLeg.StrikePrice = 0;
            OptionLeg.ExpiryDate = DateTime.Now.Date;
            OptionLeg.PutOrCall = "";
        }

        /// <summary>
        /// Replaces the equity leg with a fresh one in which every field is editable, so
        /// CheckEquityLeg sees only what the new object holds.
        /// </summary>
        public void ClearEquityField() {
            EquityLeg = new ComplexLegData();
            EquityLeg.IsEquityLeg = true;
            EquityLeg.AllowStrikeChange = true;
            EquityLeg.AllowRatioChange = true;
            EquityLeg.AllowQuantityChange = true;
            EquityLeg.AllowSideChange = true;
            EquityLeg.AllowExpiryChange = true;
            EquityLeg.AllowPutCallChange = true;
            IsStockLegChecked = false;
        }

        public void OnPreviewKeyDown(KeyEventArgs e) {
            // Backspace clears the equity destination entirely instead of deleting one character.
            if (e.Key == Key.Back) EquityLeg.EquityDestination = null;
        }
        /// <summary>
        /// The column's field path is reduced to its last segment, for example "LegInfo.ExpiryDate"
        /// becomes "ExpiryDate". The first switch keeps strategy legs in step and redetects the
        /// spread; with an active strategy, quantities then propagate and the method returns,
        /// otherwise the second switch stores the value and reprices.
        /// </summary>
        public void OptionLeg_CellChanged(CellValueChangedEventArgs e) {
            ComplexOrder orderLeg = OptionQuotesData[e.RowHandle];
            string field = ((ColumnBase)e.Column).FieldName.Split(".").Last();
            switch (field) {
                case "ExpiryDate":
                    SetStrikesForExpiry(orderLeg);
                    // SwapOptionLeg resolves the new contract from the chain and moves the quote
                    // subscription to it.
                    SwapOptionLeg(orderLeg);
                    if (OptionStrategyFactory?.ActiveStrategy != null) {
                        // Outside calendar strategies all legs share one expiry, so every leg
                        // other than the first takes the edited leg's expiry.
                        if (!OptionStrategyFactory.ActiveStrategy.ToString().Contains("Calendar")) {
                            foreach (var order in OptionQuotesData) {
                                if (order != OptionQuotesData[0]) {
                                    order.LegInfo.ExpiryDate = orderLeg.LegInfo.ExpiryDate;
                                    SetStrikesForExpiry(order);
                                    SwapOptionLeg(order);
                                }
                            }
                        }
                    }

                    CheckSpreadType();
                    break;
                case "StrikePrice":
                    {
                        SwapOptionLeg(orderLeg);
                        if (OptionStrategyFactory?.ActiveStrategy != null) {
                            // Calendar and straddle strategies keep one strike across legs, so
                            // every leg takes the edited strike.
                            if (OptionStrategyFactory.ActiveStrategy.ToString().Contains("Calendar") ||
                                OptionStrategyFactory.ActiveStrategy.ToString().Contains("Straddle")) {
                                foreach (var order in OptionQuotesData) {
                                    order.LegInfo.StrikePrice = orderLeg.LegInfo.StrikePrice;
                                    SwapOptionLeg(order);
                                }
                            }
                        }
                        CheckSpreadType();
                        break;
                    }
                case "PutOrCall":
                    SwapOptionLeg(orderLeg);
                    if (OptionStrategyFactory?.ActiveStrategy != null) {
                        // A put/call change on the first leg flips each other leg between Put and
                        // Call, based on that leg's own current value.
                        if (OptionQuotesData[0] == orderLeg) {
                            foreach (var order in OptionQuotesData) {
                                if (order != OptionQuotesData[0]) {
                                    order.LegInfo.PutOrCall = order.LegInfo.PutOrCall.IsPut() ? "Call" : "Put";
                                    SwapOptionLeg(order);
                                }
                            }
                        }
                    }

                    CheckSpreadType();
                    break;
                case "SideOpenClose": {
                    string oldSide = e.OldValue == null ? "" : e.OldValue.ToString();
                    string newSide = e.Value.ToString();
                    // When the first leg changes direction, the other legs are set to the opposite
                    // opening side. The unparenthesised || also re-checks the spread type for any
                    // change of sell direction on any row.
                    if ((OptionQuotesData[0] == orderLeg && oldSide.IsBuyOptionSide() != newSide.IsBuyOptionSide()) ||
                        oldSide.IsSellOptionSide() != newSide.IsSellOptionSide()) {
                        // Under a strategy, a side change on the first leg moves each other leg to
                        // the opening side of the opposite direction: a buy-side leg becomes "2O"
                        // and a sell-side leg becomes "1O".
                        if (OptionStrategyFactory?.ActiveStrategy != null && OptionQuotesData[0] == orderLeg) {
                            foreach (var order in OptionQuotesData) {
                                if (order != OptionQuotesData[0]) {
                                    if (order.LegInfo.SideOpenClose.IsBuyOptionSide())
                                        order.LegInfo.SideOpenClose = "2O";
                                    else if (order.LegInfo.SideOpenClose.IsSellOptionSide())
                                        order.LegInfo.SideOpenClose = "1O";
                                }
                            }
                        }

                        CheckSpreadType();
                    }
                    break;
                }
                case "Ratio":
                    CheckSpreadType();
                    break;   
            }

            // With a strategy active, the value has already been synced, so only quantity
            // propagation and repricing remain; e.Handled stops further grid handling.
            if (OptionStrategyFactory?.ActiveStrategy != null) {
                OptionLegValueChangedWhenStrategyIsActive(OptionQuotesData[e.RowHandle].LegInfo, field);
                e.Handled = true;
                return;
            }

            switch (field) {
                case "SideOpenClose":
                    // The value is written explicitly before repricing, so UpdateSumAndPackageSide
                    // sees the new side.
                    OptionQuotesData[e.RowHandle].LegInfo.SideOpenClose = (string)e.Value;
                    e.Handled = true;
                    UpdateSumAndPackageSide();
                    AskBidPriceCalculator();
                    return;
                case "Ratio":
                    // Leg quantity equals package quantity × ratio; for example, a package of 10
                    // with ratio 3 gives 30. Above MaxValue the old ratio is restored and the
                    // editor is reopened.
                    decimal val = OrderInfo.CompleteQty * (int)e.Value;
                    if (val <= MaxValue) {
                        OptionQuotesData[e.RowHandle].LegInfo.Ratio = (int)e.Value;
                        OptionQuotesData[e.RowHandle].LegInfo.Quantity = val;
                        UpdateSumAndPackageSide();
                    }
                    else {
                        OptionQuotesData[e.RowHandle].LegInfo.Ratio = (int)e.OldValue;
                        e.Source.CloseEditor();
                        e.Source.ShowEditor();
                    }

                    e.Handled = true;
                    return;
                case "Quantity":
                    // The edited quantity is stored, then the GCD rewrites every ratio and the
                    // package quantity; for example, legs of 20 and 30 give ratios 2 and 3 with a
                    // package quantity of 10.
                    OptionQuotesData[e.RowHandle].LegInfo.Quantity = (decimal)e.Value;
                    e.Handled = true;
                    CalculateGCDAndUpdateRatio();
                    UpdateSumAndPackageSide();
                    CheckSpreadType();
                    break;
            }
        }

        /// <summary>
        /// Field names come from the view; each case reprices and redetects the spread.
        /// </summary>
        public void EquityLeg_CellChanged(string field) {
            switch (field) {
                case "OrderType":
                    // Reprices the equity leg from the underlying quote according to its side
                    // before the package is recomputed.
                    UpdateEquityLegPrice();
                    UpdateSumAndPackageSide();
                    AskBidPriceCalculator();
                    CheckSpreadType();
                    return;
                case "EquityRatio":
                    // Rejects a ratio whose quantity would exceed MaxValue by restoring _oldRatio;
                    // otherwise it derives the quantity and remembers the ratio.
                    if ((decimal)EquityLeg.Ratio * OrderInfo.CompleteQty > MaxValue) {
                        EquityLeg.Ratio = _oldRatio;
                    }
                    else {
                        EquityLeg.Quantity = (decimal)EquityLeg.Ratio * OrderInfo.CompleteQty;
                        UpdateSumAndPackageSide();
                        _oldRatio = EquityLeg.Ratio;
                    }

                    CheckSpreadType();
                    return;
                case "EquityQuantity":
                    // The GCD is recomputed with the equity quantity included, so option ratios
                    // may change too.
                    CalculateGCDAndUpdateRatio();
                    UpdateSumAndPackageSide();
                    CheckSpreadType();
                    break;
            }
        }

        /// <summary>
        /// Side "1" takes the underlying ask, sides "2" and "5" take the bid, and any other side
        /// keeps the current price.
        /// </summary>
        private void UpdateEquityLegPrice() {
            EquityLeg.Price = EquityLeg.Side switch {
                "1" => (decimal)QuoteInfo?.Ask!,
                "2" or "5" => (decimal)QuoteInfo?.Bid!,
                _ => EquityLeg.Price
            };
        }

        /// <summary>
        /// Euclid's GCD over all option quantities, plus the equity quantity when an equity leg is
        /// present, becomes the package quantity. For example, quantities 20 and 30 with equity 100
        /// give 10, ratios 2 and 3, and equity ratio 10. Decimals work too: 1.5 and 1 give 0.5 with
        /// ratios 3 and 2.
        /// </summary>
        private void CalculateGCDAndUpdateRatio(bool updateRatio = true) {
            decimal gcd;
            if (CheckEquityLeg()) {
                gcd = OptionQuotesData.Select(x => x.LegInfo.Quantity).ToList().Append(EquityLeg.Quantity)
                    .Aggregate(GCD);
            }
            else {
                // With no option legs and no equity leg, the GCD is 0.
                gcd = OptionQuotesData.Count != 0 ? OptionQuotesData.Select(x => x.LegInfo.Quantity).ToList().Aggregate(GCD) : decimal.Zero;
            }

            decimal GCD(decimal d, decimal e) {
                // Zero quantities do not affect the result, since GCD(d, 0) returns d.
                return (e == 0) ? d : GCD(e, d % e);
            }

            // When every quantity is zero, or there are no legs, ratios and the package quantity
            // are left unchanged.
            if (gcd == decimal.Zero) return;
            // Strategy callers pass false so that the factory's ratios are kept and only the
            // package quantity is set.
            if (updateRatio) {
                foreach (var order in OptionQuotesData) {
                    // The (int) cast truncates any remainder of the division.
                    order.LegInfo.Ratio = (int)(order.LegInfo.Quantity / gcd);
                }

                if (CheckEquityLeg()) {
                    // The previous equity ratio is saved so that a later overflow in
                    // EquityLeg_CellChanged can restore it.
                    _oldRatio = EquityLeg.Ratio;
                    EquityLeg.Ratio = (int)(EquityLeg.Quantity / gcd);
                }
            }

            OrderInfo.CompleteQty = gcd;
        }

        public void PreviewKeyDown(object sender) {

        }

        /// <summary>
        /// The default SELVATRO is always offered, and when an account is selected OrderInfo.Selvatro is
        /// reset to it.
        /// </summary>
        public void SELVATROChangedAgainstAccount() {
            // Only string.Empty selects the default-only list; a null account takes the other
            // branch and filters for entries whose Account is null.
            if (OrderInfo.Account == string.Empty) {
                SELVATRO.Clear();
                SELVATRO.Add(DefaultSELVATROObj);
            }
            else {
                SELVATRO.Clear();
                SELVATRO.AddRange(StaticData.Instance.CmbSelvatroAccountRelationWith.Where(x => x.GetValue<string>("Account") == OrderInfo.Account));
                // The default is appended only if no entry of the account already has its Value.
                if (SELVATRO?.Any(k => k.GetValue<string>("Value") == DefaultSELVATRO) == false) {
                    SELVATRO.Add(DefaultSELVATROObj);
                }

                OrderInfo.Selvatro = DefaultSELVATRO;
            }
        }

        /// <summary>
        /// Unlocking recomputes the price immediately from the current leg mids.
        /// </summary>
        public virtual void LockPackagePrice() {
            IsPackPriceLocked = !IsPackPriceLocked;
            if (!IsPackPriceLocked) {
                UpdateSumAndPackageSide();
            }
        }

        /// <summary>
        /// A null event locks the price. Digit and decimal-point keys also lock it so that ticks do
        /// not overwrite a typed price; other keys leave the lock as it is.
        /// </summary>
        public virtual void PackPriceTextInput(KeyEventArgs e) {
            if (e == null) {
                IsPackPriceLocked = true;
                return;
            }
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal || e.Key == Key.OemPeriod) {
                IsPackPriceLocked = true;
            }
        }

        /// <summary>
        /// Skipped when the ticket is detached and locked, in modify mode, while populating, or
        /// when a price tick hits a locked price. For example, a buy leg with ask 2.10 and bid 1.90
        /// at ratio 1 gives +2.00, and a sell leg with ask 1.05 and bid 0.95 at ratio 1 gives
        /// -1.00. PriceSum is then 1.00, the price 1.00 and the side "1"/"DB".
        /// </summary>
        private void UpdateSumAndPackageSide(bool IsEvenComplex = false, bool PriceUpdated = false) {
            if (IsTicketDetach && IsPackPriceLocked || IsModify || IsPopulatingFields || (IsPackPriceLocked && !IsModify && PriceUpdated)) return;

            // For an even package, the leg and equity sums are skipped and the previous PriceSum
            // decides the side.
            if (!IsEvenComplex) {
                // Legs without a side are left out; any side other than "1" counts as negative.
                PriceSum= OptionQuotesData.Where(y => !string.IsNullOrEmpty(y.LegInfo.Side)).Sum(x => {
                    if (x.LegInfo.Side == "1") {
                        return MidPriceCalculator(x.OptionL1Data?.Ask,x.OptionL1Data?.Bid) * x.LegInfo.Ratio;
                    }
                    else {
                        return decimal.Negate(MidPriceCalculator(x.OptionL1Data?.Ask, x.OptionL1Data?.Bid) * x.LegInfo.Ratio);
                    }
                });
                OrderInfo.Price = Math.Abs(PriceSum ?? 0);
            }

            // The equity leg contributes price × ratio, added for side "1" and subtracted for any
            // other non-empty side.
            if (CheckEquityLeg() && !string.IsNullOrEmpty(EquityLeg.Side) && !IsEvenComplex) {
                PriceSum =PriceSum + (EquityLeg.Side == "1"
                    ? EquityLeg.Price * EquityLeg.Ratio
                    : decimal.Negate(EquityLeg.Price * EquityLeg.Ratio));
                OrderInfo.Price = Math.Abs(PriceSum ?? 0);
            }

            OrderPriceChanged(PriceSum ?? 0);
        }

        /// <summary>
        /// Missing prices count as 0, so ask 2.00 with no bid gives 1.00. The mid is rounded to two
        /// places away from zero, for example (1.25 + 1.20) / 2 = 1.225 becomes 1.23, and it is
        /// also written to legInfo.Price when a leg is passed.
        /// </summary>
        public decimal MidPriceCalculator(double? Ask,double? Bid,ComplexLegData legInfo = null) {
            Ask = Ask ?? 0;
            Bid = Bid ?? 0;
            legInfo ??= new ComplexLegData();
            return legInfo.Price = Math.Round(((decimal)Ask!.Value + (decimal)Bid!.Value) /2,2,MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The package ask adds the asks of side "1" legs and subtracts the bids of the others; the
        /// package bid adds their bids and subtracts the others' asks. For example, a buy leg at
        /// 2.10/1.90 and a sell leg at 1.05/0.95 give ask 1.15 and bid 0.85. Ratios are not applied
        /// here.
        /// </summary>
        public void AskBidPriceCalculator() {
            PackageAsk = OptionQuotesData.Where(y => !string.IsNullOrEmpty(y.LegInfo.Side)).Sum(x => x.LegInfo.Side == "1" ? (decimal)(x.OptionL1Data?.Ask ?? 0) : decimal.Negate((decimal)(x.OptionL1Data?.Bid ?? 0)));
            PackageBid = OptionQuotesData.Where(y => !string.IsNullOrEmpty(y.LegInfo.Side)).Sum(x => x.LegInfo.Side == "1" ? (decimal)(x.OptionL1Data?.Bid ?? 0) : decimal.Negate((decimal)(x.OptionL1Data?.Ask ?? 0)));
            if (CheckEquityLeg() && !string.IsNullOrEmpty(EquityLeg.Side)) {
                // The equity leg adds ask or bid for side "1", subtracts bid or ask for "2" and
                // "5", and adds 0 for other sides.
                PackageAsk = PackageAsk + (EquityLeg.Side == "1" ? (decimal)(QuoteInfo?.Ask ?? 0) : EquityLeg.Side == "2" || EquityLeg.Side == "5" ? decimal.Negate((decimal)(QuoteInfo?.Bid ?? 0)) : 0);

                PackageBid = PackageBid + (EquityLeg.Side == "1" ? (decimal)(QuoteInfo?.Bid ?? 0) : EquityLeg.Side == "2" || EquityLeg.Side == "5" ? decimal.Negate((decimal)(QuoteInfo?.Ask ?? 0)) : 0);
            }
        }

        /// <summary>
        /// Clicking PackageBid or PackageAsk makes its absolute value the price and its sign the
        /// side; any parameter, even an unknown one, locks the price.
        /// </summary>
        public void UpdatePackagePriceFromBidAsk(object parameter) {
            switch (parameter as string) {
                case nameof(PackageBid):
                    OrderInfo.Price = Math.Abs(PackageBid ?? 0);
                    OrderPriceChanged(PackageBid ?? 0);
                    break;
                case nameof(PackageAsk):
                    OrderInfo.Price = Math.Abs(PackageAsk ?? 0);
                    OrderPriceChanged(PackageAsk ?? 0);
                    break;
            }

            IsPackPriceLocked = true;
        }

        public void PackageQuantityChanged(EditValueChangedEventArgs e) {
            // The check covers every option ratio and the equity ratio; if any product exceeds
            // MaxValue, the package quantity reverts to its old value and no leg changes.
            if (OptionQuotesData.Select(x => x.LegInfo.Ratio).ToList().Append(EquityLeg.Ratio).All(y => y * OrderInfo.CompleteQty <= MaxValue)) {
                foreach (var item in OptionQuotesData) {
                    // For example, ratios 1 and 2 with a package quantity of 5 give leg quantities
                    // 5 and 10.
                    item.LegInfo.Quantity = item.LegInfo.Ratio * OrderInfo.CompleteQty;
                }

                EquityLeg.Quantity = EquityLeg.Ratio * OrderInfo.CompleteQty;
                UpdateSumAndPackageSide();
            }
            else {
                OrderInfo.CompleteQty = (decimal)e.OldValue;
            }

            // Clears the detached state, so the first skip condition in UpdateSumAndPackageSide no
            // longer applies.
            IsTicketDetach = false;
            e.Handled = true;
        }

        /// <summary>
        /// A positive price gives "1"/"DB", a negative one "2"/"CR", and zero "5"/"EV". For a
        /// manual entry, a positive price changes the side only from "EV", so typing 1.50 while
        /// "CR" keeps "CR".
        /// </summary>
        public void OrderPriceChanged(decimal Price, bool IsManualUpdated = false) {
            if (Price > 0 && (IsManualUpdated ? PackageSide == "EV" : true)) {
                OrderInfo.Side = "1";
                PackageSide = "DB";
            }
            else if (Price < 0) {
                OrderInfo.Side= "2";
                PackageSide = "CR";
            }
            else if (Price == 0) {
                OrderInfo.Side = "5";
                PackageSide = "EV";
            }
        }

        public void PriceInputUpdated() {
            // OrderInfo.Price holds an absolute value, so a manual entry is never negative, and
            // only zero or a change out of "EV" moves the side.
            OrderPriceChanged(OrderInfo.Price ?? 0, true);
        }

        /// <summary>
        /// Swaps "CR" and "DB" and locks the price; "EV" is left as it is.
        /// </summary>
        public void UpdatePacakageSide() {
            IsPackPriceLocked = true;
            switch (PackageSide) { 
                case "CR":
                    OrderInfo.Side = "1";
                    PackageSide = "DB";
                break;
                case "DB":
                    OrderInfo.Side = "2";
                    PackageSide = "CR";
                    break;
            }
        }
        /// <summary>
        /// Add, remove and reset unlock the price unless the ticket is detached, then reprice;
        /// replace and move are ignored.
        /// </summary>
        public void OptionQuotesData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    if (!IsTicketDetach)
                        IsPackPriceLocked = false;
                    UpdateSumAndPackageSide();
                    AskBidPriceCalculator();
                    break;
            }
        }

        /// <summary>
        /// The equity leg counts as present when price, quantity or ratio is positive or Side is
        /// non-null, even "", whatever IsStockLegChecked says.
        /// </summary>
        private bool CheckEquityLeg() {
            if (EquityLeg.Price > 0 || EquityLeg.Quantity > 0 || EquityLeg.Ratio > 0 || EquityLeg.Side != null) return true;
            return false;
        }

        public void ShowStockLeg() {
            // Checking the stock box while the option legs are already at the limit shows the
            // limit message and unchecks the box again.
            if (!CheckBeforeAddLeg() && IsStockLegChecked) {
                ShowMaxLegMessage();
                IsStockLegChecked = false;
                return;
            }
            ComplexOrderTicketWindowViewModel ticketWindowViewModel = ParentViewModel as ComplexOrderTicketWindowViewModel;
            if (ticketWindowViewModel != null) {
                ticketWindowViewModel.IsShowStockLeg = IsStockLegChecked;
                if (IsStockLegChecked) {
                    // A ticket-window parent grows or shrinks by the stock leg height as the box
                    // toggles.
                    ticketWindowViewModel.Height += ticketWindowViewModel.StockLegHeight;
                } else {
                    ticketWindowViewModel.Height -= ticketWindowViewModel.StockLegHeight;
                }
            }
            if (!IsStockLegChecked) {
                // Unchecking discards the equity leg, so it stops counting in prices and in the
                // order.
                ClearEquityField();
            }
            UpdateSumAndPackageSide();
            AskBidPriceCalculator();
            CheckSpreadType();
        }
        /// <summary>
        /// A SELVATRO value not in the list is added so the combo can still display it.
        /// </summary>
        public void ProcessSELVATROValue() {
            if (string.IsNullOrEmpty(OrderInfo.Selvatro)) {
                return;
            }
            dynamic tempSELVATRO;
            // Matching is by Name. A missing value is added with Value, Name, Account and a
            // RecordID of account + "_" + value, for example "A1_X".
            bool result = SELVATRO.Count(x => x.GetValue<string>("Name") == OrderInfo.Selvatro) == 0;
            if (result) {
                tempSELVATRO = new ExpandoObject();
                tempSELVATRO.Value = OrderInfo.Selvatro;
                tempSELVATRO.Name = OrderInfo.Selvatro;
                tempSELVATRO.Account = OrderInfo.Account;
                tempSELVATRO.RecordID = OrderInfo.Account + "_" + OrderInfo.Selvatro;
                SELVATRO.Add(tempSELVATRO);
            }
        }

        public void RoutesAgainstAccount() {
            // With no account, both route lists and the destination are cleared.
            if (OrderInfo.Account == string.Empty) {
                Routes.Clear();
                EquityRoutes.Clear();
                OrderInfo.Destination = "";
                return;
            }

            // The account entry is found by "ID", and its "Booth" value (or "" if it is not found)
            // filters both the complex and the equity routes.
            var acc = StaticData.Instance.CmbAccounts.FirstOrDefault(p => p.GetValue<string>("ID") == OrderInfo.Account);

            Routes.Clear();
            EquityRoutes.Clear();
            Routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account, DestinationType.Complex, acc != null ? acc.GetValue<string>("Booth") : ""));
            EquityRoutes.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account, DestinationType.Equity, acc != null ? acc.GetValue<string>("Booth") : ""));
            // A blank destination takes the default route only when that route is in the new list;
            // an existing destination is kept.
            if (OrderInfo.Destination == string.Empty) {
                if (string.IsNullOrEmpty(TicketSettings.DefaultRoute) || Routes.All(k => k.GetValue<string>("Value") != TicketSettings.DefaultRoute)) {
                    OrderInfo.Destination = string.Empty;
                } else {
                    OrderInfo.Destination = TicketSettings.DefaultRoute;
                }
            }
        }

        private void SetWindowTitleWithHaltReason() {
            // The halt suffix is empty without a trading status; it reads " [status: Reason
            // Unknown]" without a reason, and " [status: reason]" otherwise.
            string title = _merData?.GetValueOrDefault<string>("Name") ?? "";
            // Adding trading status to the title
            string tradingstatus = string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) ? ""
                                    : string.IsNullOrEmpty(QuoteInfo.TradingStatusReasonDetail) ? $" [{QuoteInfo.TradingStatusDetail}: Reason Unknown]"
                                    : $" [{QuoteInfo.TradingStatusDetail}: {QuoteInfo.TradingStatusReasonDetail}]";
            SetWindowTitle(title, tradingstatus);
        }

        /// <summary>
        /// Only a parent with ISupportWindowTitle is updated, and BaseTitle mirrors the result. For
        /// example, parent base "Ticket", title "T" and suffix " [H: R]" give "Ticket [T] [H: R]";
        /// an empty title gives "Ticket [H: R]".
        /// </summary>
        private void SetWindowTitle(string title, string HaltReason = "") {
            if (ParentViewModel != null) {
                if (ParentViewModel is ISupportWindowTitle parent) {
                    if (string.IsNullOrEmpty(title)) {
                        parent.WindowTitle = BaseTitle = parent.BaseTitle + HaltReason;
                    }
                    else {
                        parent.WindowTitle = BaseTitle = $"{parent.BaseTitle} [{title}]{HaltReason}";
                    }
                }
            }
        }

        private void ShowMaxLegMessage() {
            MessageBox.ShowMessage("You can add a maximum of 4 legs in total, with the following combinations:\r\n" +
                                   "\r\n" +
                                   "1 Equity Leg and up to 3 Options Legs\r\n" +
                                   "\r\n" +
                                   "Or up to 4 Options Legs\r\n" +
                                   "\r\n" +
                                   "Please adjust your selection accordingly.", "Leg Limit Exceeded",
                MessageButton.OK, MessageIcon.Information);
        }

        /// <summary>
        /// The format is "symbol MMM d, yyy strike PUT|CALL". Any character other than 'P' or 'C'
        /// leaves the suffix blank, so callers map "0"/"1" first. Duplicate checks compare these
        /// strings.
        /// </summary>
        public string CreateDescription(string OptSymbol, DateTime Expiry, decimal StrikePx, char PutOrCall) {
            return $"{OptSymbol} {Expiry:MMM d, yyy} {StrikePx.ToStrikePriceFormat()} {(PutOrCall == 'P' ? "PUT" : PutOrCall == 'C' ? "CALL" : "")}";
        }
        public void Send() {
            // Stops on missing permission or a table validation error; the equity leg takes the
            // underlying symbol before the order is built.
            if (!IsComplexOperationsAllowed() || TableHasValidationError) return;
            EquityLeg.Symbol = OrderInfo.Symbol;
            SendOrder();
        }

        /// <summary>
        /// Only quantity and price are compared with the loaded order; without a loaded order it
        /// returns false.
        /// </summary>
        public bool CheckOrderModified() {
            if (LibBOOrderInfo != null) {
                return !(LibBOOrderInfo.CompleteQty == OrderInfo.CompleteQty &&
                         (decimal)LibBOOrderInfo.Price == OrderInfo.Price);
            }

            return false;
        }

        /// <summary>
        /// Account and route names are taken from the selected combo items, falling back to the raw
        /// codes. The leg field strings are built (which also resets OrderExtraFields), and the
        /// result holds the option legs, plus the equity leg when it is present.
        /// </summary>
        public (BindableOEMessage, List<ComplexLegData>) SetUpOrder() {
            OrderInfo.ClientID = (cmbAccountSelected as ExpandoObject)?.GetValueOrDefault("Name", OrderInfo.Account);
            OrderInfo.DestinationDesc = (SelectedRoute as ExpandoObject)?.GetValueOrDefault("Name", OrderInfo.Destination);
            OrderInfo.IsComplexTrade = true;
            OrderInfo.OptionsFields = FillOptionsFields();
            OrderInfo.ComplexOrderFields = FillComplexFields();
            OrderInfo.ClearingFirm = OrderInfo.Selvatro;

            if (!IsModify) {
                OrderInfo.MessageTag = MessageTag.CreateComplexOrder;
                OrderInfo.SubMessageTag = SubMessageTag.None;
            }

            List<ComplexLegData> orders = OptionQuotesData.Select(x => x.LegInfo).ToList();

            if (CheckEquityLeg()) {
                orders.Add(EquityLeg);
            }

            return new(OrderInfo, orders);
        }

        private void SendOrder(bool messageBoxShown = false) {
            try {
                _logger.Info("{Class} : {Method}, Sending Order to OE.", nameof(ComplexOrderQuickEntryViewModel), nameof(SendOrder));

                var (orderInfo, orders) = SetUpOrder();

                var IsOrderModified = true;
                // In modify mode, an unchanged quantity and price lead to the "Kindly Modify"
                // message instead of a send.
                if (IsModify) {
                    IsOrderModified = CheckOrderModified();
                }
                // Legs are counted with the equity leg included, so one option leg plus a stock
                // leg is enough.
                if (orders.Count <= 1) {
                    MessageBox.ShowMessage("Please add at least two Legs.", "Complex Order", MessageButton.OK, MessageIcon.Information);
                    return;
                }
                if (IsOrderModified) {
                    OrderManagerResponse response;
                    if (!IsModify) {
                        // The last argument tells the order manager whether locates are permitted
                        // for the complex ticket window.
                        response = Managers.OrderManager.Instance.PerformAction(new CommandInfo() {
                            Command = ENCommandType.SendComplexOrder.ToString(),
                            Args = new object[] {
                                OrderInfo, orders, MessageBox, IsConfirmationMessageboxAllowed, TicketSettings,
                                string.Empty,
                                PackageManager.Instance.WindowPermissionIsEnable("ComplexTicketWindow", "IsLocateAllowed")
                            }
                        });
                    }
                    else {
                        response = Managers.OrderManager.Instance.PerformAction(new CommandInfo() {
                            Command = ENCommandType.ReplaceComplexOrder.ToString(),
                            Args = new object[] {
                                OrderInfo, orders, MessageBox, IsConfirmationMessageboxAllowed, TicketSettings
                            }
                        });
                    }

                    // Only a modify ticket closes, and CloseModfiy closes it only on success.
                    if (response is OrderManagerResponse.OrderSuccessfull or OrderManagerResponse.OrderRejected) {
                        if (IsModify) {
                            CloseModfiy(response);
                        }
                    }
                }
                else {
                    MessageBox.ShowMessage("Kindly Modify this order to proceed.", "Complex Order Modification", MessageButton.OK, MessageIcon.Error);
                }
            }
            catch (system.Exception e) {
                // Failures are logged and not rethrown, so the ticket stays open with its data.
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Pipe-delimited key=value pairs with a leading and a trailing pipe.
        /// </summary>
        private string FillOptionsFields() {
            return $"|4={OrderInfo.Selvatro}|5={OrderInfo.OptionSymbol}|203={OrderInfo.CoveredOrUncovered}|204={OrderInfo.CustomerOrFirm}|";
        }

        private void CloseModfiy(OrderManagerResponse orderResponse) {
            if (WindowService != null && orderResponse == OrderManagerResponse.OrderSuccessfull) {
                WindowService.Close();
            }
        }

        private string FillExtraFields() {
            string eqDest = EquityLeg.EquityDestination.Replace('|', '\u0002');
            return $"2={eqDest}|4={'P'}|5={'0'}|15=1|";
        }

        /// <summary>
        /// Starts with a leg count that includes the equity leg, then the equity block, then one
        /// block per option leg. For example, two option legs plus stock give "|555=3|" followed by
        /// three blocks. OrderExtraFields is reset here each time.
        /// </summary>
        private string FillComplexFields() {
            
            bool IsEquityContactInComplex = CheckEquityLeg();

            StringBuilder complexBuilder = IsEquityContactInComplex
                ? new StringBuilder($"|555={OptionQuotesData.Count + 1}|")
                : new StringBuilder($"|555={OptionQuotesData.Count}|");

            OrderInfo.OrderExtraFields = "|11=1|";

            if (IsEquityContactInComplex) {
                if (!string.IsNullOrEmpty(EquityLeg.EquityDestination)) {
                    OrderInfo.OrderExtraFields += FillExtraFields();
                }
                complexBuilder.Append(
                    $"8=1|600={EquityLeg.Symbol}|624={EquityLeg.Side}|623={EquityLeg.Ratio}|6={EquityLeg.Quantity}|7={EquityLeg.Price}|");
            }

            foreach (var item in OptionQuotesData) {
                // The expiry is written three ways, as year-month, as the day number (int.Parse
                // turns "07" into 7) and as the full date; put/call becomes 'P' or 'C'.
                complexBuilder.Append(
                    $"8=0|600={item.LegInfo.OptionSymbol}|610={item.LegInfo.ExpiryDate:yyyy-MM}|612={item.LegInfo.StrikePrice.ToStrikePriceFormat()}|564={item.LegInfo.OpenClose}|205={int.Parse(item.LegInfo.ExpiryDate.ToString("dd"))}|611={item.LegInfo.ExpiryDate:yyyy-MM-dd}|608={(item.LegInfo.PutOrCall.IsPut()?'P':'C')}|624={item.LegInfo.Side}|623={item.LegInfo.Ratio}|6={item.LegInfo.Quantity}|7={item.LegInfo.Price}|");
            }
            return complexBuilder.ToString();
        }
        #endregion
        #region Popup and Flyout Operations

        /// <summary>
        /// Needs a symbol. A new row resets the editor, while an edit keeps the values loaded by
        /// EditRow; then the popup opens and a chain load is requested.
        /// </summary>
        public void OpenOptionSymbolPopUp(bool isEdit = false) {
            if (!string.IsNullOrEmpty(OrderInfo.Symbol)) {
                if(!isEdit)
                ClearOptionsField();
                CheckForSymbolOptionData();
            }
        }

        public void CloseOptionSymbolPopUp() {
            IsOpen = false;
            // Signals the view that the popup's resources can be released.
            IsDisposeRequired = true;
        }

        private void CheckForSymbolOptionData() {
            IsWaitIndicatorVisible = true;
            IsOpen = true;
            // These flags only request the chain; the popup shows the wait indicator until data
            // arrives.
            IsCheckForOptionChainData = true;
        }

        /// <summary>
        /// A popup put/call of "0"/"1" becomes 'P'/'C' and "Put"/"Call"; other values are kept,
        /// with a blank description suffix. A duplicate returns with the popup still open. The new
        /// leg has no quote subscription and IsContractAvailable set to false.
        /// </summary>
        public void OK() {
            string optionDesc = CreateDescription(OrderInfo.Symbol, OptionLeg.ExpiryDate,
                OptionLeg.StrikePrice, (OptionLeg.PutOrCall == "0" ? 'P' : OptionLeg.PutOrCall == "1" ? 'C' : default));
            if (CheckDuplicateLeg(optionDesc, OptionLeg.SideOpenClose)) return;
            ComplexLegData leg = new ComplexLegData();
            leg.Symbol = OrderInfo.Symbol;
            leg.OptionSymbol = OrderInfo.OptionSymbol;
            leg.OptionDesc = optionDesc;
            leg.StrikePrice = OptionLeg.StrikePrice;
            leg.ExpiryDate = OptionLeg.ExpiryDate;
            leg.PutOrCall = OptionLeg.PutOrCall == "0" ? "Put" : OptionLeg.PutOrCall == "1" ? "Call" : OptionLeg.PutOrCall;
            leg.IsContractAvailable = false;

            // Only an append adds a leg; when CurrentRow addresses an existing row, that row is
            // left as it is and only the popup closes.
            if (CurrentRow == OptionQuotesData.Count) {
                OptionQuotesData.Add(new ComplexOrder { LegInfo = leg });
                if (OptionQuotesData.Count == 4 && IsStockLegChecked &&
                    !CheckEquityLeg()) {
                    // With four option legs, ShowStockLeg shows the limit message and unchecks the
                    // stock leg.
                    ShowStockLeg();
                }
            }
            ClearOptionsField();
            IsOpen = false;
            IsFlyoutClosed = !IsFlyoutClosed;
        }

        private bool CheckBeforeAddLeg() {
            // Counts option legs only: four are the limit, or three when the equity leg holds
            // data. For example, three option legs plus stock quantity 100 return false.
            int c = OptionQuotesData.Count(x => !x.LegInfo.IsEquityLeg);
            if (c == 4) {
                return false;
            }
            if (c == 3 && CheckEquityLeg()) {
                return false;
            }

            return true;
        }

        private bool ValidateOnAddLeg() {
            if (!CheckBeforeAddLeg()) {
                ShowMaxLegMessage();
                return false;
            }

            CurrentRow = OptionQuotesData.Count;
            return true;
        }

        public void AddRow() {
            if (!ValidateOnAddLeg()) return;
            OpenOptionSymbolPopUp();
        }

        public void EditRow(object obj) {
            RowData rowData = obj as RowData;
            // Negative row handles are ignored; otherwise the row's strike, expiry and put/call
            // are loaded into the editor before the popup opens in edit mode.
            if (rowData.RowHandle.Value >= 0) {
                CurrentRow = rowData.RowHandle.Value;
                IsOpen = false;
                OptionLeg.StrikePrice = OptionQuotesData[CurrentRow].LegInfo.StrikePrice;
                OptionLeg.ExpiryDate = OptionQuotesData[CurrentRow].LegInfo.ExpiryDate;
                OptionLeg.PutOrCall = OptionQuotesData[CurrentRow].LegInfo.PutOrCall;
                OpenOptionSymbolPopUp(true);
            }
        }

        public void RemoveRow(object obj) {
            var tempObj = obj as ComplexOrder;
            if (tempObj != null) {
                // Only legs with a live contract and quote are unsubscribed, which matches how
                // UnsubscribeComplexLegOptions selects them.
                if (tempObj.LegInfo.IsContractAvailable && tempObj.OptionL1Data != null) {
                    if (tempObj.OptionL1Data != null)
                        tempObj.OptionL1Data.PropertyChanged -= OptionL1Data_PropertyChanged;
                    UnRegisterOptionSymbol(tempObj.LegInfo.Symbol, tempObj.LegInfo.OSISymbol);
                }

                // The removal also raises CollectionChanged, which unlocks and reprices;
                // CurrentRow then points at the end again.
                OptionQuotesData.Remove(tempObj);
                CurrentRow = OptionQuotesData.Count;

                UpdateSumAndPackageSide();
                CheckSpreadType();
                AskBidPriceCalculator();
            }
        }

        #endregion

        public void OnLoad() {
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e) {
            // The underlying is released only when this ticket owns it, while option legs are
            // released in any case.
            if (!string.IsNullOrEmpty(OrderInfo.Symbol) && IsL1EquityVisible) {
                UnRegisterSymbol(OrderInfo.Symbol);
            }
            UnsubscribeComplexLegOptions();
        }

        /// <summary>
        /// Display codes and the values stored in SideOpenClose; GetOptionSideValue holds the same
        /// mapping.
        /// </summary>
        private void LoadOptionSides(ObservableCollection<ExpandoObject> list) {
            AddProperty("BO", "1O", list);
            AddProperty("BC", "1C", list);
            AddProperty("SO", "2O", list);
            AddProperty("SC", "2C", list);
        }

        private void LoadEquitySides(ObservableCollection<OrderSide> list) {
            list.AddRange(new OrderSide[] {
                new OrderSide() { SideName = "Buy", SideValue = "1" },
                new OrderSide() { SideName = "Sell", SideValue = "2" },
                new OrderSide() { SideName = "Short", SideValue = "5" },
            });
        }

        /// <summary>
        /// "nX" formats give masks with X decimal places, for example "n2" gives "###,##0.00;";
        /// unknown formats keep the previous mask.
        /// </summary>
        private void SetInputPriceMask(string format) {
            switch (format) {
                case "n0":
                    PriceInputMask = "###,##0;";
                    break;
                case "n1":
                    PriceInputMask = "###,##0.0;";
                    break;
                case "n2":
                    PriceInputMask = "###,##0.00;";
                    break;
                case "n3":
                    PriceInputMask = "###,##0.000;";
                    break;
                case "n4":
                    PriceInputMask = "###,##0.0000;";
                    break;
                case "n5":
                    PriceInputMask = "###,##0.00000;";
                    break;
                case "n6":
                    PriceInputMask = "###,##0.000000;";
                    break;
            }
        }

        private void AddProperty(string val1, string Val2, ObservableCollection<ExpandoObject> list) {
            dynamic temp;
            temp = new ExpandoObject();
            temp.DisplayMember = val1;
            temp.ValueMember = Val2;
            list.Add(temp);
        }

        /// <summary>
        /// Saves the title, the stock leg box, the advanced options flag and the underlying symbol
        /// on top of the base state.
        /// </summary>
        public override ExpandoObject GetState() {
            dynamic state = base.GetState();
            state.BaseTitle = BaseTitle;
            state.IsStockLegChecked = IsStockLegChecked;
            state.IsShowAdvancedOptions = IsShowAdvancedOptions;
            state.Symbol = QuoteInfo.Symbol;
            return state;
        }

        public override void SetState(ExpandoObject state) {
            base.SetState(state);
            IsStockLegChecked = state.GetValueOrDefault("IsStockLegChecked", false);
            IsShowAdvancedOptions = state.GetValueOrDefault("IsShowAdvancedOptions", false);
            // Restoring the symbol fires L1Quote_PropertyChanged, which resubscribes market data
            // for it.
            QuoteInfo.Symbol = state.GetValueOrDefault<string>("Symbol");
        }
        private void OnDeActivateStrategy(object sender, EventArgs e) {
            // Deactivating a strategy in the market watch resets this ticket.
            ClearFields();
        }

        /// <summary>
        /// Clears the ticket, lets the factory build the legs (and, for covered calls and married
        /// puts, the equity leg and the quote), then sets the package quantity without changing the
        /// factory's ratios. Any other type throws. Finally it attaches tick handlers, fills the
        /// combos and activates the spread type.
        /// </summary>
        private  void OnActivateStrategy(object sender, NewStrategyMessage message) {
            ClearFields();
            var leg = new ObservableCollection<ComplexOrder>();
            ComplexLegData equityLegData = new ComplexLegData();
            // Passed by reference, so the factory may hand back a different quote object, which
            // becomes QuoteInfo.
            L1Quote quoteData = QuoteInfo;

            switch (message.OptionStrategyType) {
                case OptionStrategyType.BuyButterflyPut:
                case OptionStrategyType.SellButterflyPut:
                case OptionStrategyType.BuyButterflyCall:
                case OptionStrategyType.SellButterflyCall:
                    OptionStrategyFactory.ActivateStrategy(message.OptionStrategyType, message.OptionContractsList, ref leg);
                    OptionQuotesData.AddRange(leg);
                    IsStockLegChecked = false;
                    CalculateGCDAndUpdateRatio(false);
                    UpdateSumAndPackageSide();
                    break;
                case OptionStrategyType.BuyCoveredCall:
                case OptionStrategyType.SellCoveredCall:
                case OptionStrategyType.BuyMarriedPut:
                case OptionStrategyType.SellMarriedPut:
                    OptionStrategyFactory.ActivateStrategy(message.OptionStrategyType, message.OptionContractsList, ref leg, ref equityLegData, ref quoteData);
                    OptionQuotesData.AddRange(leg);
                    EquityLeg = equityLegData;
                    QuoteInfo = quoteData;
                    IsStockLegChecked = true;
                    CalculateGCDAndUpdateRatio(false);
                    UpdateSumAndPackageSide();
                    break;
                case OptionStrategyType.BuyIronCondorPut:
                case OptionStrategyType.BuyIronCondorCall:
                case OptionStrategyType.SellIronCondorPut:
                case OptionStrategyType.SellIronCondorCall:
                case OptionStrategyType.BuyCondorPut:
                case OptionStrategyType.SellCondorPut:
                case OptionStrategyType.BuyCondorCall:
                case OptionStrategyType.SellCondorCall:
                case OptionStrategyType.BuyStraddleCall:
                case OptionStrategyType.SellStraddleCall:
                case OptionStrategyType.BuyStraddlePut:
                case OptionStrategyType.SellStraddlePut:
                case OptionStrategyType.BuyVerticalPut:
                case OptionStrategyType.SellVerticalPut:
                case OptionStrategyType.BuyCalendarCall:
                case OptionStrategyType.SellCalendarCall:
                case OptionStrategyType.BuyCalendarPut:
                case OptionStrategyType.SellCalendarPut:
                case OptionStrategyType.BuyIronButterflyPut:
                case OptionStrategyType.BuyIronButterflyCall:
                case OptionStrategyType.SellIronButterflyPut:
                case OptionStrategyType.SellIronButterflyCall:
                case OptionStrategyType.BuyStranglePut:
                case OptionStrategyType.BuyStrangleCall:
                case OptionStrategyType.SellStranglePut:
                case OptionStrategyType.SellStrangleCall:
                case OptionStrategyType.BuyVerticalCall:
                case OptionStrategyType.SellVerticalCall:
                    OptionStrategyFactory.ActivateStrategy(message.OptionStrategyType, message.OptionContractsList, ref leg);
                    OptionQuotesData.AddRange(leg);
                    IsStockLegChecked = false;
                    CalculateGCDAndUpdateRatio(false);
                    UpdateSumAndPackageSide();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            SubscribePropertyChangeComplexLegOptions();
            foreach (var order in OptionQuotesData) {
                SetExpiriesAndPutCalls(order);
                SetStrikesForExpiry(order);
            }

            SetSpreadType(message.OptionStrategyType);
        }
        private void OptionLegValueChangedWhenStrategyIsActive(ComplexLegData opLeg, string fieldName) {
            // Handles only quantities above -1. Option-only strategies set each leg after the
            // first to the edited quantity × that leg's ratio, for example 5 with ratios 2 and 1
            // gives 10 and 5. Other strategies scale the equity leg instead.
            if (fieldName == nameof(ComplexLegData.Quantity) && opLeg.Quantity > -1) {
                switch (OptionStrategyFactory!.ActiveStrategy) {
                    case OptionStrategyType.BuyButterflyPut or OptionStrategyType.SellButterflyPut or
                        OptionStrategyType.BuyButterflyCall or OptionStrategyType.SellButterflyCall or OptionStrategyType.BuyIronCondorPut or OptionStrategyType.BuyIronCondorCall or OptionStrategyType.SellIronCondorPut or OptionStrategyType.SellIronCondorCall or OptionStrategyType.BuyCondorPut or OptionStrategyType.SellCondorPut or OptionStrategyType.BuyCondorCall or OptionStrategyType.SellCondorCall or OptionStrategyType.BuyStraddleCall or OptionStrategyType.SellStraddleCall or OptionStrategyType.BuyStraddlePut or OptionStrategyType.SellStraddlePut or OptionStrategyType.BuyVerticalPut or OptionStrategyType.SellVerticalPut or OptionStrategyType.BuyCalendarCall or OptionStrategyType.SellCalendarCall or OptionStrategyType.BuyCalendarPut or OptionStrategyType.SellCalendarPut or OptionStrategyType.BuyIronButterflyPut or OptionStrategyType.BuyIronButterflyCall or OptionStrategyType.SellIronButterflyPut or OptionStrategyType.SellIronButterflyCall or OptionStrategyType.BuyStranglePut or OptionStrategyType.BuyStrangleCall or OptionStrategyType.SellStranglePut or OptionStrategyType.SellStrangleCall or OptionStrategyType.BuyVerticalCall or OptionStrategyType.SellVerticalCall:
                        foreach (var complexOption in OptionQuotesData.Skip(1)) {
                            complexOption.LegInfo.Quantity = opLeg.Quantity * complexOption.LegInfo.Ratio;
                        }

                        break;
                    default:
                        EquityLeg.Quantity = opLeg.Quantity * EquityLeg.Ratio;
                        break;
                }
            }
             
            // Ratios are kept and only the package quantity is recomputed, then price and bid/ask
            // follow.
            CalculateGCDAndUpdateRatio(false);
            UpdateSumAndPackageSide();
            AskBidPriceCalculator();
        }
       
        public void OnLegPutCallPopUpOpen(ComplexOrder leg) {
            var list = AllPutAndCalls.ToList();
            // Each leg receives its own copy of the put/call list.
            leg.LegInfo.AllPutAndCalls =  new ObservableCollection<string>(list);
        }

        public void OnLegExpiryPopUpOpen(ComplexOrder leg) {
            var list = AllOptionChainDataForCurrentSymbol.Select(x => x.Expiry).ToList();
            // Expiries are de-duplicated by date, because the chain has one row per strike for
            // each expiry.
            leg.LegInfo.AllExpiries = new ObservableCollection<DateTime>(list.DistinctBy(x=>x.Date));
        }

        public void OnLegStrikePricePopUpOpen(ComplexOrder leg) {
            // Offers only the strikes for the leg's own expiry, sorted, with the half-strike
            // filter applied.
            var legFilter = AllOptionChainDataForCurrentSymbol.Where(exp => exp.Expiry.Date == leg.LegInfo.ExpiryDate.Date)
                .Where(x => !ShowStrikePxMultipleOfHalfOnly ||
                            x.StrikePrice % 0.5m == 0).Select(x => x.StrikePrice).ToList();
            leg.LegInfo.AllStrikes = new ObservableCollection<decimal>(legFilter.OrderBy(x => x));
        }

        /// <summary>
        /// In Custom mode the popup offers the strategy detected from the current legs (and the
        /// stock leg when checked) as a second choice.
        /// </summary>
        public void OnSpreadTypePopUpOpen() {
            if (CurrentSpreadType == OptionStrategyType.Custom) {
                if (OptionQuotesData == null || OptionQuotesData.Count == 0) {
                    SetSpreadType();
                    return;
                }
                var detectStrategy = StrategyDetective.Detect(new List<ComplexOrder>(OptionQuotesData), IsStockLegChecked ? EquityLeg : null);
                if (detectStrategy != null) SpreadTypes = new ObservableCollection<OptionStrategyType>(){OptionStrategyType.Custom, detectStrategy.Value};
            }
        }

        public void OnSpreadTypePopUpClose() {
            if (CurrentSpreadType == OptionStrategyType.Custom) {
                // Staying on Custom while a strategy was offered, or with one option leg plus a
                // checked stock leg, locks custom mode so that later detection does not switch it;
                // choosing the strategy unlocks and applies it.
                if (OptionQuotesData != null &&
                    ((OptionQuotesData.Count > 1 && SpreadTypes.Count > 1) ||
                     (OptionQuotesData.Count == 1 && IsStockLegChecked && EquityLeg != null)))
                    IsCustomModeLocked = true;
                SetSpreadType();
            } else {
                IsCustomModeLocked = false;
                SetSpreadType(SpreadTypes[1]);
            }
        }

        /// <summary>
        /// Set Expiries and Put/Calls to Combobox
        /// </summary>
        /// <param name="leg"></param>
        private void SetExpiriesAndPutCalls(ComplexOrder leg) {
            var list = AllOptionChainDataForCurrentSymbol.Select(x => x.Expiry).ToList();
            // Distinct by date, as in OnLegExpiryPopUpOpen.
            leg.LegInfo.AllExpiries = new ObservableCollection<DateTime>(list.DistinctBy(x => x.Date));
            leg.LegInfo.AllPutAndCalls = new ObservableCollection<string>(AllPutAndCalls);
        }

        /// <summary>
        /// Set Stikes to Combobox by selecting expiry
        /// </summary>
        /// <param name="leg"></param>
        private void SetStrikesForExpiry(ComplexOrder leg) {
            // Keeps the strikes of the leg's expiry that pass the half-strike filter, sorted
            // ascending.
            var legFilter = AllOptionChainDataForCurrentSymbol.Where(exp => exp.Expiry.Date == leg.LegInfo.ExpiryDate.Date).ToList()
                .Where(x => !ShowStrikePxMultipleOfHalfOnly || x.StrikePrice % 0.5m == 0).Select(x => x.StrikePrice)
                .ToList();
            leg.LegInfo.AllStrikes = new ObservableCollection<decimal>(legFilter.OrderBy(x => x));
        }

        /// <summary>
        /// Given a strategy, it always lists Custom plus that strategy; a locked custom mode stops
        /// there. Otherwise it activates the strategy, sets the stock box and assigns edit rights.
        /// Without a strategy it resets to Custom and clears the active strategy. CheckSpreadType
        /// passes a strategy only when legs exist.
        /// </summary>
        private void SetSpreadType(OptionStrategyType? strategy = null) {
            if (strategy != null) {
                SpreadTypes = new ObservableCollection<OptionStrategyType>(){OptionStrategyType.Custom, strategy.Value};
                if (IsCustomModeLocked) return;
                CurrentSpreadType = strategy.Value;
                OptionStrategyFactory.ActiveStrategy = strategy.Value;
                switch (OptionStrategyFactory.ActiveStrategy) {
                    case OptionStrategyType.BuyCoveredCall
                        or OptionStrategyType.SellCoveredCall
                        or OptionStrategyType.BuyMarriedPut
                        or OptionStrategyType.SellMarriedPut:
                        IsStockLegChecked = true;
                        break;
                    default:
                        IsStockLegChecked = false;
                        break;
                }

                foreach (var order in OptionQuotesData) {
                    order.LegInfo.AllowStrikeChange = true;
                }
                // The first leg controls expiry, side, strike and quantity, but not ratio; its
                // put/call is editable except for straddles, strangles, married puts and covered
                // calls.
                OptionQuotesData[0].LegInfo.AllowExpiryChange = true;
                OptionQuotesData[0].LegInfo.AllowSideChange = true;
                OptionQuotesData[0].LegInfo.AllowStrikeChange = true;
                OptionQuotesData[0].LegInfo.AllowQuantityChange = true;
                OptionQuotesData[0].LegInfo.AllowRatioChange = false;
                OptionQuotesData[0].LegInfo.AllowPutCallChange = false;
                if (!(strategy.Value.ToString().Contains("Straddle") || strategy.Value.ToString().Contains("Strangle") || strategy.Value.ToString().Contains("MarriedPut") || strategy.Value.ToString().Contains("CoveredCall")))
                    OptionQuotesData[0].LegInfo.AllowPutCallChange = true;
                // Strategy families are matched by substring of the enum name: calendars let the
                // second leg change expiry but not strike, and straddles lock both.
                if (strategy.Value.ToString().Contains("Calendar")) {
                    OptionQuotesData[1].LegInfo.AllowExpiryChange = true;
                    OptionQuotesData[1].LegInfo.AllowStrikeChange = false;
                }
                else if (strategy.Value.ToString().Contains("Straddle")) {
                    OptionQuotesData[1].LegInfo.AllowExpiryChange = false;
                    OptionQuotesData[1].LegInfo.AllowStrikeChange = false;
                }
            } else {
                SpreadTypes = new ObservableCollection<OptionStrategyType>(){OptionStrategyType.Custom};
                CurrentSpreadType = OptionStrategyType.Custom;
                OptionStrategyFactory.ActiveStrategy = null;
            }
        }

        private void CheckSpreadType() {
            if (OptionQuotesData == null || OptionQuotesData.Count == 0) {
                SetSpreadType();
                return;
            }
            // The stock leg takes part in detection only while its box is checked.
            var detectStrategy = StrategyDetective.Detect(new List<ComplexOrder>(OptionQuotesData),IsStockLegChecked? EquityLeg:null);
            if (detectStrategy != null) {
                SetSpreadType(detectStrategy);
                DetectedStrategy = detectStrategy;
                if (IsCustomModeLocked) {
                    DetectedStrategyIndicatorVisibility = true;
                    // After three seconds, the indicator is turned off on a thread-pool thread.
                    Task.Run(async () => {
                        await Task.Delay(3000);
                        DetectedStrategyIndicatorVisibility = false;
                    });
                }
            }
            else {
                SetSpreadType();
                DetectedStrategy = null;
                DetectedStrategyIndicatorVisibility = false;
            }
        }

        /// <summary>
        /// Releases the leg's old quote and rebuilds its description. With a zero strike or no
        /// chain row for that expiry and strike, it only recomputes ratios and price and leaves the
        /// leg unsubscribed. Otherwise it takes the put or call symbols from the row and
        /// subscribes.
        /// </summary>
        private void SwapOptionLeg(ComplexOrder orderLeg) {
            if (orderLeg.OptionL1Data != null) {
                if (orderLeg.OptionL1Data != null) orderLeg.OptionL1Data.PropertyChanged -= OptionL1Data_PropertyChanged;
                UnRegisterOptionSymbol(orderLeg.LegInfo.Symbol, orderLeg.LegInfo.OSISymbol);
                orderLeg.OptionL1Data = null;
            }

            // Any value that is not a put is described as a call.
            orderLeg.LegInfo.OptionDesc = CreateDescription(orderLeg.LegInfo.OptionSymbol, orderLeg.LegInfo.ExpiryDate, orderLeg.LegInfo.StrikePrice, orderLeg.LegInfo.PutOrCall.IsPut() ? 'P' : 'C');
            if (orderLeg.LegInfo.StrikePrice == decimal.Zero) {
                CalculateGCDAndUpdateRatio();
                UpdateSumAndPackageSide();
                return;
            }
            var optionData = AllOptionChainDataForCurrentSymbol.FirstOrDefault(x => x.Expiry.Date == orderLeg.LegInfo.ExpiryDate.Date && x.StrikePrice == orderLeg.LegInfo.StrikePrice);
            if (optionData == null) {
                CalculateGCDAndUpdateRatio();
                UpdateSumAndPackageSide();
                return;
            }
            if (orderLeg.LegInfo.PutOrCall.IsPut()) {
                orderLeg.LegInfo.Symbol = optionData.PutSymbolData.Symbol;
                orderLeg.LegInfo.OSISymbol = optionData.PutSymbolData.OSISymbol;
            }
            else {
                orderLeg.LegInfo.Symbol = optionData.CallSymbolData.Symbol;
                orderLeg.LegInfo.OSISymbol = optionData.CallSymbolData.OSISymbol;
            }

            orderLeg.OptionL1Data = RegisterSymbolForL1OptionMarketData(orderLeg.LegInfo.Symbol, orderLeg.LegInfo.OSISymbol);
            // Reached only with a chain match; the provider may still return no quote.
            if (orderLeg.OptionL1Data != null)
                orderLeg.OptionL1Data.PropertyChanged += OptionL1Data_PropertyChanged;
            CalculateGCDAndUpdateRatio();
            UpdateSumAndPackageSide();
        }

        private void ListenToMessages()
        {
            // Drag messages from other views (a different SenderId) set the drop target state
            // while a drag runs; any other message hides the target.
            Messenger.Default.Register<OptionContractDragMessage>(this, (message) =>
            {
                if (message.IsStarted && message.SenderId != UniqueId)
                {

                    // Only contracts on the same underlying, the part of the contract symbol
                    // before '/', may be dropped.
                    if (QuoteInfo != null && !string.IsNullOrEmpty(QuoteInfo.Symbol) && QuoteInfo.Symbol == message.Contract.Symbol.Split('/')[0])
                    {
                        var opt = message.Contract.PutOrCall;
                        char optValue = (opt == "Put" || opt == "0") ? 'P' : 'C';
                        string putOrCall = (opt == "Put" || opt == "0") ? "0" : "1";
                        // The message's contract is normalised to "0"/"1"; DropContract accepts
                        // both that form and "Put".
                        message.Contract.PutOrCall = putOrCall;
                        var optionDesc = CreateDescription(message.Contract.OptionSymbol, message.Contract.ExpiryDate, message.Contract.StrikePrice, Convert.ToChar(optValue));
                        // A modify ticket shows the target but refuses every drop.
                        if (IsModify)
                        {
                            IsDropAllowed = false;
                            IsContractDropTargetShown = true;
                            return;
                        }

                        // Three option legs plus a stock leg with data fill all four places, so
                        // the drop is refused.
                        if (OptionQuotesData.Count == 3 && IsStockLegChecked && CheckEquityLeg())
                        {
                            IsDropAllowed = false;
                            IsContractDropTargetShown = true;
                            return;
                        }

                        // Three option legs with an empty checked stock leg still leave a place;
                        // the drop will uncheck the stock leg.
                        if (OptionQuotesData.Count == 3 && IsStockLegChecked && !CheckEquityLeg())
                        {
                            IsDropAllowed = true;
                            IsContractDropTargetShown = true;
                            return;
                        }
                        // A new contract is refused once four option legs exist, and allowed below
                        // that.
                        if (!CheckDuplicateLeg(optionDesc, message.Contract.SideOpenClose, false) && OptionQuotesData.Count == 4)
                        {
                            IsDropAllowed = false;
                        }
                        else if (CheckDuplicateLeg(optionDesc, message.Contract.SideOpenClose, false))
                        {
                            // A duplicate with the same side is refused; an opposite side is
                            // allowed because the drop removes that leg.
                            if (OptionQuotesData.FirstOrDefault(x => x.LegInfo?.OptionDesc == optionDesc && x.LegInfo.SideOpenClose == message.Contract.SideOpenClose) != null)
                            {
                                IsDropAllowed = false;
                            }
                            else
                            {
                                IsDropAllowed = true;
                            }
                        }
                        else
                        {
                            IsDropAllowed = true;
                        }
                    }
                    else
                    {
                        IsDropAllowed = false;
                    }

                    IsContractDropTargetShown = true;
                }
                else
                {
                    IsContractDropTargetShown = false;
                    IsDropAllowed = false;
                }
            });
        }

        /// <summary>
        /// A contract already present on a different side is removed, and one on the same side
        /// changes nothing. Otherwise a new leg is appended with one quantity increment and the
        /// contract's price, and its side fills both Side and SideOpenClose before the usual
        /// recalculation.
        /// </summary>
        public void DropContract(DroppableComplexContract contractData) {
            if (contractData == null)
                return;
            CurrentRow = OptionQuotesData.Count;
            var opt = contractData.PutOrCall;
            char optValue = (opt == "Put" || opt == "0") ? 'P' : 'C';
            string putOrCall = (opt == "Put" || opt == "0") ? "0" : "1";
            contractData.PutOrCall = putOrCall;
            string optionDesc = CreateDescription(contractData.OptionSymbol, contractData.ExpiryDate, contractData.StrikePrice, Convert.ToChar(optValue));
            if (CheckDuplicateLeg(optionDesc, contractData.SideOpenClose, false)) {
                var order = OptionQuotesData.First(x => x.LegInfo?.OptionDesc == optionDesc);
                if (order.LegInfo.SideOpenClose != contractData.SideOpenClose) {
                    OptionQuotesData.Remove(order);
                } 
            } else if (CurrentRow == OptionQuotesData.Count) {
                if (!ValidateOnAddLeg()) return;
                var leg = new ComplexLegData();
                leg.Symbol = contractData.Symbol;
                leg.OSISymbol = contractData.OSISymbol;
                leg.OptionSymbol = contractData.OptionSymbol;
                leg.ExpiryDate = contractData.ExpiryDate;
                leg.StrikePrice = contractData.StrikePrice;
                leg.OptionDesc = optionDesc;
                leg.Quantity = (decimal)(int)TicketSettings.QtyIncrement;
                leg.Price = contractData.Price;
                leg.Side = contractData.SideOpenClose;
                leg.SideOpenClose = contractData.SideOpenClose;
                leg.PutOrCall = contractData.PutOrCall == "0" ? "Put" : "Call";
                OptionQuotesData.Add(new ComplexOrder { LegInfo = leg });
                if (OptionQuotesData.Count == 4 && IsStockLegChecked && !CheckEquityLeg()) {
                    IsStockLegChecked = false;
                }
                OptionQuotesData[CurrentRow].OptionL1Data = RegisterSymbolForL1OptionMarketData(contractData.Symbol, contractData.OSISymbol);
                if (OptionQuotesData[CurrentRow].OptionL1Data != null)
                    OptionQuotesData[CurrentRow].OptionL1Data.PropertyChanged += OptionL1Data_PropertyChanged;
                SetExpiriesAndPutCalls(OptionQuotesData[CurrentRow]);
                SetStrikesForExpiry(OptionQuotesData[CurrentRow]);
            }
            CalculateGCDAndUpdateRatio();
            UpdateSumAndPackageSide();
            CheckSpreadType();
            AskBidPriceCalculator();
        }

        /// <summary>
        /// Maps the display codes to stored side values as LoadOptionSides does; unknown codes give
        /// "".
        /// </summary>
        private string GetOptionSideValue(string side) {
            switch (side) {
                case "BO":
                    return "1O";

                case "BC":
                    return "1C";

                case "SO":
                    return "2O";

                case "SC":
                    return "2C";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Loads a ticket handed over from another ticket: it marks this one as detached, blocks
        /// repricing while fields are copied, and then restores side, price and spread state from
        /// the source.
        /// </summary>
        public void SetComplexTicketDetails(BindableOEMessage paramOrderInfo, List<ComplexLegData> paramOrderLegs,
            ComplexLegData paramEquityLeg, bool paramEquityLegIsChecked, bool paramIsPackPriceLocked,
            bool paramIsAdvanceOptionsShown, bool paramIsCustomModeLocked) {
            // A missing source order or a missing local order leaves the ticket untouched.
            if (paramOrderInfo == null || OrderInfo == null)
                return;

            if (!string.IsNullOrEmpty(paramOrderInfo.Symbol)) {
                _recentSubscribedSymbolsList.Insert(
                    0, item: new SymbolLookupDetail {
                        SymbolTitle = paramOrderInfo.Symbol
                    });
                SearchSymbolChosen(paramOrderInfo.Symbol);
            }

            // Detached plus the copied lock state makes UpdateSumAndPackageSide keep a locked
            // source price.
            IsTicketDetach = true;
            IsPopulatingFields = true;
            IsPackPriceLocked = paramIsPackPriceLocked;
            IsShowAdvancedOptions = paramIsAdvanceOptionsShown;
            OrderInfo.Symbol = paramOrderInfo.Symbol;
            // Subscribes the underlying only once and only for a non-blank symbol.
            if (!_isL1Subscribed && !string.IsNullOrWhiteSpace(OrderInfo.Symbol)) {
                QuotesData.First().Quote = RegisterSymbol(paramOrderInfo.Symbol);
            }

            if (paramEquityLeg != null) {
                IsStockLegChecked = paramEquityLegIsChecked;
                // The leg is rebuilt as a new object, though its AllStrikes, AllExpiries and
                // AllPutAndCalls collections are the source's own instances.
                EquityLeg = new ComplexLegData() {
                    StrikePrice = paramEquityLeg.StrikePrice,
                    ExpiryDate = paramEquityLeg.ExpiryDate,
                    Symbol = paramEquityLeg.Symbol,
                    OSISymbol = paramEquityLeg.OSISymbol,
                    OptionSymbol = paramEquityLeg.OptionSymbol,
                    OptionDesc = paramEquityLeg.OptionDesc,
                    Ratio = paramEquityLeg.Ratio,
                    Quantity = paramEquityLeg.Quantity,
                    Price = paramEquityLeg.Price,
                    Side = paramEquityLeg.Side,
                    PutOrCall = paramEquityLeg.PutOrCall,
                    IsEquityLeg = paramEquityLeg.IsEquityLeg,
                    AllowStrikeChange = paramEquityLeg.AllowStrikeChange,
                    AllowExpiryChange = paramEquityLeg.AllowExpiryChange,
                    AllowQuantityChange = paramEquityLeg.AllowQuantityChange,
                    AllowRatioChange = paramEquityLeg.AllowRatioChange,
                    AllowSideChange = paramEquityLeg.AllowSideChange,
                    AllowPutCallChange = paramEquityLeg.AllowPutCallChange,
                    AllStrikes = paramEquityLeg.AllStrikes,
                    AllExpiries = paramEquityLeg.AllExpiries,
                    AllPutAndCalls = paramEquityLeg.AllPutAndCalls,
                    DTCC = paramEquityLeg.DTCC,
                    EquityDestination = paramEquityLeg.EquityDestination,
                    IsContractAvailable = paramEquityLeg.IsContractAvailable,
                    OpenClose = paramEquityLeg.OpenClose
                };
                EquitySelectedSide = EquitySides.FirstOrDefault(x => x.SideValue == paramEquityLeg.Side);
            }

            // Only option legs are copied from the list; the equity leg comes from paramEquityLeg.
            // Each copy gets its own quote subscription and tick handler.
            foreach (var leg in paramOrderLegs) {
                if (!leg.IsEquityLeg) {
                    var legData = new ComplexLegData() {
                        StrikePrice = leg.StrikePrice,
                        ExpiryDate = leg.ExpiryDate,
                        Symbol = leg.Symbol,
                        OSISymbol = leg.OSISymbol,
                        OptionSymbol = leg.OptionSymbol,
                        OptionDesc = leg.OptionDesc,
                        Ratio = leg.Ratio,
                        Quantity = leg.Quantity,
                        Price = leg.Price,
                        Side = leg.Side,
                        SideOpenClose = leg.SideOpenClose,
                        PutOrCall = leg.PutOrCall,
                        IsEquityLeg = leg.IsEquityLeg,
                        AllowStrikeChange = leg.AllowStrikeChange,
                        AllowExpiryChange = leg.AllowExpiryChange,
                        AllowQuantityChange = leg.AllowQuantityChange,
                        AllowRatioChange = leg.AllowRatioChange,
                        AllowSideChange = leg.AllowSideChange,
                        AllowPutCallChange = leg.AllowPutCallChange,
                        AllStrikes = leg.AllStrikes,
                        AllExpiries = leg.AllExpiries,
                        AllPutAndCalls = leg.AllPutAndCalls,
                        DTCC = leg.DTCC,
                        EquityDestination = leg.EquityDestination,
                        IsContractAvailable = leg.IsContractAvailable,
                        OpenClose = leg.OpenClose
                    };

                    ComplexOrder data = new() {
                        LegInfo = legData, OptionL1Data = RegisterSymbolForL1OptionMarketData(legData.Symbol, legData.OSISymbol)
                    };
                    if (data.OptionL1Data != null) {
                        data.OptionL1Data.PropertyChanged += OptionL1Data_PropertyChanged;
                    }

                    OptionQuotesData.Add(data);
                }
            }

            OrderInfo.CompleteQty = paramOrderInfo.CompleteQty;
            OrderInfo.Price = paramOrderInfo.Price;
            OrderInfo.Account = paramOrderInfo.Account;
            OrderInfo.CommType = paramOrderInfo.CommType;
            OrderInfo.Side = paramOrderInfo.Side;
            OrderInfo.TimeInForce = paramOrderInfo.TimeInForce;
            OrderInfo.OrdType = paramOrderInfo.OrdType;
            OrderInfo.CustomerOrFirm = paramOrderInfo.CustomerOrFirm;
            OrderInfo.CoveredOrUncovered = paramOrderInfo.CoveredOrUncovered;
            OrderInfo.ExecBroker = paramOrderInfo.ExecBroker;
            OrderInfo.Selvatro = paramOrderInfo.Selvatro;

            // Account and route combo selections are looked up by "Value" so that SetUpOrder can
            // read their names.
            cmbAccountSelected = StaticData.Instance.CmbAccounts.FirstOrDefault(x => x.GetValue<string>("Value") == paramOrderInfo.Account);
            OrderInfo.Destination = paramOrderInfo.Destination;
            SelectedRoute = Routes.FirstOrDefault(k => k.GetValue<string>("Value") == OrderInfo.Destination);

            // The copy is always a new order, whatever the source was.
            IsModify = false;
            // Same rule as for open-ticket commands: an even package keeps its price, and a sell
            // side gets a negative sign so that OrderPriceChanged keeps it.
            var packageFlag = paramOrderInfo.Side == "5" && paramOrderInfo.Price == 0;
            OrderPriceChanged(OrderInfo.Side == "2" ? -1 * OrderInfo.Price.GetValueOrDefault() : OrderInfo.Price.GetValueOrDefault());
            IsPopulatingFields = false;
            UpdateSumAndPackageSide(packageFlag);
            AskBidPriceCalculator();
            // A source locked in Custom mode stays Custom, so strategy detection is skipped.
            if (paramIsCustomModeLocked) {
                IsCustomModeLocked = paramIsCustomModeLocked;
                return;
            }
            CheckSpreadType();
        }
    }
}
