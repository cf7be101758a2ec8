/*
 * Runs an options quick-entry order panel that lives inside a parent view model. It fills a bound
 * order message, keeps that message in step with the parent, and sends new or replacement option
 * orders through the OrderManager singleton. Setting ParentViewModel starts
 * OnParentViewModelChanged, which copies fonts, the order, the quote and the ticket settings from
 * whichever interfaces the parent implements, listens to the parent's property changes, and then
 * runs Initialize and applies any open-ticket command details. Property changes on the order
 * message reset option fields and record recently used symbols. The side buttons set side and
 * open/close before SendOrder builds the options string, resolves any peg reference price, and
 * chooses between send and replace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Client.Global;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO.DTOs;
using Client.LibBO.Transactional;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using SymbolData = Client.MktLibBO.BusinessObjects.SymbolData;
using Client.Providers.DataProviders;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DynamicData;
using Microsoft.Win32;
using NLog;
using Color = System.Windows.Media.Color;
using ContentControl = System.Windows.Controls.ContentControl;
using EditValueChangingEventArgs = DevExpress.Xpf.Editors.EditValueChangingEventArgs;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress POCO view models get a runtime proxy, so the virtual auto-properties raise change
    /// notifications. Methods named On&lt;Property&gt;Changed, such as OnParentViewModelChanged,
    /// OnIsModifyChanged and OnIsPxEnabledChanged, run when the matching property changes, and
    /// public void methods are exposed as commands.
    /// </summary>
    [POCOViewModel()]
    public class OptionQuickEntryViewModel : StateAwareViewModel, ISupportParentViewModel, IOrderAwareViewModel, IOptionChainData
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual object ParentViewModel { get; set; }
        /// <summary>
        /// The instance normally comes from the parent's OrderInfo, so edits made here and edits
        /// made by the parent touch the same object. Assign it through UpdateOrderInfo so that the
        /// change handler moves with it.
        /// </summary>
        public virtual BindableOEMessage OrderInfo { get; set; }
        /// <summary>
        /// Holds a snapshot of the order's field values, taken by OnIsModifyChanged when modify
        /// mode is switched on.
        /// </summary>
        public virtual IDictionary<string, object> OldOEMessage { get; set; }
        /// <summary>
        /// Bound list for the symbol drop-down. SearchSymbol replaces it with lookup results, and
        /// ShowRecentSubscribedSymbols replaces it with the recent list.
        /// </summary>
        public virtual IList<SymbolLookupDetail> MruList { get; set; }
        public virtual TicketSettings ts { get; set; }
        public virtual bool IsModify { get; set; }
        /// <summary>
        /// OK sets this to true and SearchSymbol sets it back to false. While it is true,
        /// SymbolLostFocus does not start a new option-chain check.
        /// </summary>
        public virtual bool PopupDataFilled { get; set; }
        public virtual object cmbAccountSelected { get; set; }
        public virtual object SelectedRoute { get; set; }
        /// <summary>
        /// When true, each side button sends only if the current Side already matches it, and
        /// ClearFields keeps both Side and Symbol.
        /// </summary>
        public virtual bool ForceSide { get; set; }
        public virtual GeneralSettings GeneralWindowSettings { get; set; }
        public virtual BindableOEMessage LastOrder { get; set; } = new BindableOEMessage();
        public virtual ObservableCollection<string> PriceTypeSource { get; set; }
        public virtual bool IsShowOptionsChain { get; set; }
        public virtual string WaitIndicatorText { get; set; } = "Checking Data...";
        /// <summary>
        /// CheckForSymbolOptionData raises this flag together with the wait indicator and IsOpen.
        /// </summary>
        public virtual bool IsCheckForOptionChainData { get; set; }
        public virtual bool CloseAfterSelection { get; set; } = true;
        public virtual bool IsWaitIndicatorVisible { get; set; }
        private Subject<Func<ExpandoObject, bool>> LocateSummaryFilterPredicateStream { get; set; }= new Subject<Func<ExpandoObject, bool>>();
        public virtual bool IsOpen { get; set; }
        public virtual bool IsFlyoutClosed { get; set; }

        /// <summary>
        /// Exposes the symbol through IOptionChainData. It is null until OrderInfo has been
        /// assigned.
        /// </summary>
        public string SymbolForChainData => OrderInfo?.Symbol;
        public virtual bool IsDisposeRequired { get; set; }
        /// <summary>
        /// Starts with every account relation. SELVATROChangedAgainstAccount narrows it to one
        /// account, and ProcessNewValue appends typed values that are not yet in it.
        /// </summary>
        public virtual ObservableCollection<ExpandoObject> SELVATRO { get; set; } =
            new(StaticData.Instance.CmbSelvatroAccountRelationWith.ToList());

        public virtual object Parameter { get; set; }

        private IDisposable clearFieldSubsription;
        private IDisposable locateSummarySubscription;
        private SymbolData symbolData;
        private IDisposable linkedWindowSubscription;
        /// <summary>
        /// Built in the constructor with Value and Name both set to defaultSELVATRO. It is added
        /// back whenever a filtered list lacks that value, so the default can always be selected.
        /// </summary>
        private dynamic DefaultSELVATROObj;

        /// <summary>
        /// SetDefaults falls back to this value when the ticket settings give none, and
        /// SELVATROChangedAgainstAccount forces it after each account change.
        /// </summary>
        private string defaultSELVATRO = "294";
        public bool IsConfirmationMessageboxAllowed { get; private set; }
        public virtual long EtbQty { get; set; }
        public virtual L1Quote QuoteInfo { get; set; }
        private bool isSymbolSubscribe { get; set; }
        public virtual OptionTicketSettings OptionTicketSetting { get; set; }
        public virtual ICurrentWindowService WindowService => this.GetService<ICurrentWindowService>();
        public virtual bool IsPxEnabled { get; set; } = true;
        public virtual DateTime CurrentDate { get; set; } = DateTime.Today;
        public virtual string PriceType { get; set; }
        /// <summary>
        /// When this is empty, UnSubscribeForLinked returns without disposing the linked-window
        /// subscription. The symbol handler also checks it before building a linked-symbol object.
        /// </summary>
        private string selectedColor { get; set; }
        /// <summary>
        /// The order being modified. SetOpenTicketCommandField captures it, and CheckOrderModified
        /// compares it with the edited values.
        /// </summary>
        public virtual Order LibBOOrderInfo { get; set; }
        public virtual string PriceControlText { get; set; }

        public IObservableCache<Position, string> PositionObservable { get; set; }
        /// <summary>
        /// LoadPosition reads ExecQty from this property.
        /// </summary>
        public Position _Position { get; set; }
        /// <summary>
        /// Set to false for embedded tickets, for the market-watch source and while modifying.
        /// SendOrder copies SymbolHint into Symbol only while this is true.
        /// </summary>
        public virtual bool IsSymbolEnabled { get; set; } = true;
        public virtual ObservableCollection<ExpandoObject> Routes { get; set; } = new ObservableCollection<ExpandoObject>();

        public virtual string ETBHTBSymbol { get; set; }
        public virtual string OldSymbol { get; set; }
        public virtual string SymbolHint { get; set; }
        public virtual MyKeyGestures SendBUYOpenkey { get; set; }
        public virtual MyKeyGestures SendBUYClosekey { get; set; }
        public virtual MyKeyGestures SendSELLOpenkey { get; set; }
        public virtual MyKeyGestures SendSELLClosekey { get; set; }
        public virtual MyKeyGestures ClearFieldskey { get; set; }
        public virtual FontSettings BarFontSetting { get; set; }
        public virtual WindowSourceType SourceType { get; set; }
        public virtual bool ShowOptionDesc { get; set; }
        public virtual bool IsOrderCreationAllowed { get; set; } = true;
        public virtual bool IsOptionTicketAllowed { get; set; } = true;

        public virtual bool IsShowAdvancedOptions { get; set; }
        public virtual bool IsShowSymbolAndText { get; set; }

        public virtual List<string> FirmAccount { get; set; }
        public virtual string FilteredFirm { get; set; }

        /// <summary>
        /// Created here directly rather than resolved as a service. It supplies the matches that
        /// SearchSymbol writes into MruList.
        /// </summary>
        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        /// <summary>
        /// _lastSymbolHint holds the newest hint typed, _symbolSearching holds the hint whose
        /// lookup is running, and the flag keeps at most one lookup in flight at a time.
        /// </summary>
        private string _lastSymbolHint = ""; private string _symbolSearching = ""; private bool _isSearchInprogress = false;
        /// <summary>
        /// Kept newest first, with no two entries sharing a SymbolTitle. Entries are inserted by
        /// OrderInfo_PropertyChanged.
        /// </summary>
        private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new();
        /// <summary>
        /// Keyed by each item's "Value" member, so an item can be found by its account code.
        /// </summary>
        public virtual ObservableKeyedCollection<string, ExpandoObject> cmbAccounts { get; set; }

        /// <summary>
        /// Starts as Standalone. It changes only when the parent reports an Embedded ticket, and
        /// this handler never switches it back.
        /// </summary>
        private ENTicketType TicketType = ENTicketType.Standalone;


        /// <summary>
        /// ts is not assigned in the constructor; OnParentViewModelChanged takes it from the
        /// parent. Code that reads ts, such as ClearFields, therefore depends on the parent having
        /// been set first.
        /// </summary>
        public OptionQuickEntryViewModel()
        {
            Name = "OptionQuickEntryViewModel";
            PriceControlText = "Price";
            // The handler is attached to the dispatcher of the constructing thread. At shutdown it
            // detaches the settings handler and disposes the subscriptions.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;

            MruList= new ObservableCollection<SymbolLookupDetail>();
            GeneralWindowSettings = Managers.Settings.Instance.GeneralSettings;
            OptionTicketSetting = Managers.Settings.Instance.OptionStockTicketSettings;
            IsOptionTicketAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow");
            DefaultSELVATROObj = new ExpandoObject();
            DefaultSELVATROObj.Value = defaultSELVATRO;
            DefaultSELVATROObj.Name = defaultSELVATRO;
            cmbAccounts = new ObservableKeyedCollection<string,ExpandoObject>(x=>x.GetValue<string>("Value"));
            cmbAccounts.AddRange(StaticData.Instance.CmbAccounts);
           
        }

        /// <summary>
        /// Example: the user types "AA" and a lookup for "AA" starts. The user then types "AAP"
        /// while it runs, so _lastSymbolHint becomes "AAP" and the call returns early. When the
        /// first lookup finishes, the second continuation sees "AAP" differs from "AA" and searches
        /// again. Only the newest hint is re-queried; hints typed in between are dropped.
        /// </summary>
        public void SearchSymbol(string symbolHint)
        {
            // The hint and the popup state are updated before the blank check, so clearing the box
            // also clears the hint and closes the popup.
            SymbolHint = symbolHint ?? "";
            PopupDataFilled = false;
            IsOpen = false;
            if (string.IsNullOrWhiteSpace(symbolHint))
                return;
            _lastSymbolHint = symbolHint.Trim();
            // A lookup is already running. The newest hint is stored above and will be picked up
            // when that lookup completes.
            if (_isSearchInprogress)
                return;
            _isSearchInprogress = true;
            _symbolSearching = _lastSymbolHint;
            _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching)
                .ContinueWith(task =>
                {
                    // task.Result is read only for a completed lookup, and the busy flag is cleared
                    // on every path. The continuation also
                    // runs on a thread-pool thread, so MruList is assigned off the UI thread.
                    if (!task.IsFaulted && !task.IsCanceled)
                        MruList = task.Result;
                    _isSearchInprogress = false;
                })
                .ContinueWith(task =>
                {
                    // This continuation is chained after the one that clears the busy flag, so the
                    // recursive call can start a new lookup instead of returning early.
                    if (_lastSymbolHint != _symbolSearching)
                        SearchSymbol(_lastSymbolHint);
                });
        }

        /// <summary>
        /// Setting Symbol fires OrderInfo_PropertyChanged, which resets strike, put/call and expiry
        /// before the option-chain check opens.
        /// </summary>
        public void SearchSymbolChosen(string symbol)
        {
            SymbolHint = symbol;
            OrderInfo.Symbol = symbol;
            OldSymbol = OrderInfo.Symbol;
            if (IsOpen)
            {
                CloseOptionSymbolPopUp();
            }
            CheckForSymbolOptionData();
        }

        /// <summary>
        /// Assigns the internal list itself rather than a copy.
        /// </summary>
        public void ShowRecentSubscribedSymbols()
        {
            MruList = _recentSubscribedSymbolsList;
        }

        /// <summary>
        /// The Ask, Bid, Last and Mid cases copy a price once from the current quote, and the
        /// existing price is kept when there is no quote. Example for Mid: an ask of 1.20 and a bid
        /// of 1.10 give 1.15. The peg cases clear the price and relabel the control, and SendOrder
        /// reads that label to detect a pegged order. Any other value restores the "Price" label
        /// and leaves the price unchanged.
        /// </summary>
        public void PriceType_ValueChanged()
        {
            PriceControlText = "Price";
            switch (PriceType)
            {
                case "Ask":
                    OrderInfo.Price = QuoteInfo != null ? Convert.ToDecimal(QuoteInfo.Ask) : OrderInfo.Price;
                    break;
                case "Bid":
                    OrderInfo.Price = QuoteInfo != null ? Convert.ToDecimal(QuoteInfo.Bid) : OrderInfo.Price;
                    break;
                case "Last":
                    OrderInfo.Price = QuoteInfo != null ? Convert.ToDecimal(QuoteInfo.DisplayLast) : OrderInfo.Price;
                    break;
                case "Mid":
                    OrderInfo.Price = QuoteInfo != null ? (Convert.ToDecimal(QuoteInfo.Ask) + Convert.ToDecimal(QuoteInfo.Bid)) / 2 : OrderInfo.Price;
                    break;
                case "Peg To Ask":
                    OrderInfo.Price = null;
                    PriceControlText = "Peg To Ask";
                    break;
                case "Peg To Bid":
                    OrderInfo.Price = null;
                    PriceControlText = "Peg To Bid";
                    break;
                case "Peg To Last":
                    OrderInfo.Price = null;
                    PriceControlText = "Peg To Last";
                    break;
            }
        }

        public void OrdType_SelectedValueChanged()
        {
            // A value of "1" disables the price field. OnIsPxEnabledChanged then zeroes the price.
            IsPxEnabled = OrderInfo.OrdType != "1";
        }

        /// <summary>
        /// Zeroes the price when the field becomes disabled, so a stale value is not sent with the
        /// order.
        /// </summary>
        public void OnIsPxEnabledChanged()
        {
            if (!IsPxEnabled)
            {
                OrderInfo.Price = 0;
            }
        }

        /// <summary>
        /// Runs on any change to the ticket settings and rounds price and strike through the
        /// PriceDecimalPlaces format string. Example: with "F2", 1.236 formats as "1.24" and parses
        /// back as 1.24. A null price becomes 0.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OrderInfo.Price = decimal.Parse(OrderInfo.Price?.ToString(ts.PriceDecimalPlaces) ?? "0");
            OrderInfo.StrikePrice =  decimal.Parse(OrderInfo.StrikePrice.ToString(ts.PriceDecimalPlaces));
        }

        /// <summary>
        /// The order of these calls sets the order in the drop-down. The strings must match the
        /// cases in PriceType_ValueChanged and SendOrder exactly. Initialize calls this on a fresh
        /// collection, so entries are not duplicated.
        /// </summary>
        private void GetPriceType()
        {
            PriceTypeSource.Add("Ask");
            PriceTypeSource.Add("Bid");
            PriceTypeSource.Add("Last");
            PriceTypeSource.Add("Mid");
            PriceTypeSource.Add("Peg To Ask");
            PriceTypeSource.Add("Peg To Bid");
            PriceTypeSource.Add("Peg To Last");
        }

        /// <summary>
        /// Runs once when the dispatcher shuts down and releases what OnParentViewModelChanged
        /// attached.
        /// </summary>
        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            ts.PropertyChanged -= Settings_PropertyChanged;
            clearFieldSubsription?.Dispose();
            UnSubscribeForLinked();
        }
        /// <summary>
        /// The steps must run in this order. SourceType must be known before the font is chosen.
        /// OrderInfo and ts must be set before Initialize, because ClearFields reads ts. Initialize
        /// must run before SetOpenTicketCommandField, so that the command's values overwrite the
        /// cleared defaults rather than the other way round.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            _logger.Info("{Class} : {Method}, Loading QuickEntry window.", nameof(OptionQuickEntryViewModel), nameof(OnParentViewModelChanged));
            if (ParentViewModel == null) return;
            if (ParentViewModel is OptionTicketViewModel source)
            {
                SourceType = source.SourceType;
            }
            if (ParentViewModel is ITicketFontSetting tktFontSetting)
            {
                if (SourceType == WindowSourceType.OptionsMarketWatch)
                {
                    BarFontSetting = Managers.Settings.Instance.OptMktWatchSettings.WindowFontSettings;
                }
                else
                {

                    BarFontSetting = tktFontSetting.FontSettings;
                }
            }

            if (ParentViewModel is IOrderAwareViewModel orderAware)
            {
                UpdateOrderInfo(orderAware.OrderInfo);
            }
            if (ParentViewModel is IQuoteAwareViewModel quoteAwarem)
            {
                QuoteInfo = quoteAwarem.QuoteInfo;
            }

            if (ParentViewModel is IStateInfoHolder stateInfoHolder)
            {
                stateInfoHolder.RegisterState(this);
            }


            if (ParentViewModel is IEntryConfigurationAwareViewModel entryConfigurationAware)
            {
                // Keeps the earlier settings when the parent supplies none.
                ts = entryConfigurationAware.TicketSettings??ts;
                ts.PropertyChanged += Settings_PropertyChanged;
                IsModify = entryConfigurationAware.IsModify;
                ForceSide = entryConfigurationAware.ForceSide;

                // Only true values trigger a clear; false values on the stream are ignored.
                clearFieldSubsription = entryConfigurationAware.RequestClearFields
                    .Where(x => x).Subscribe(x =>
                    {
                        ClearFields();
                    });
                IsConfirmationMessageboxAllowed = entryConfigurationAware.IsConfirmationMessageboxAllowed;
                IsShowSymbolAndText = entryConfigurationAware.IsShowSymbolAndText;
            }
            

           
            if (ParentViewModel is INotifyPropertyChanged propertyChanged)
            {
                propertyChanged.PropertyChanged += NotifyProperty_PropertyChanged;
            }
            Initialize();
            if (ParentViewModel is ISupportOpenTicketCommand openTicketCommand)
            {
                _logger.Info("{Class} : {Method}, Setting fields from OpenTicketCommand parameter.", nameof(OptionQuickEntryViewModel), nameof(OnParentViewModelChanged));
                SetOpenTicketCommandField(openTicketCommand.OpenTicketCommandDetails);
            }
        }

        /// <summary>
        /// Detaches from the old message before attaching to the new one. Without this, edits to
        /// the old message would still drive this view model, and reassigning the same message
        /// would attach the handler twice. A null message is allowed and leaves no handler
        /// attached.
        /// </summary>
        private void UpdateOrderInfo(BindableOEMessage latestOrderInfo)
        {
            if (OrderInfo != null)
                OrderInfo.PropertyChanged -= OrderInfo_PropertyChanged;
            OrderInfo = latestOrderInfo;
            if(OrderInfo != null)
                OrderInfo.PropertyChanged += OrderInfo_PropertyChanged;
        }

        /// <summary>
        /// Returns only when both OptionSymbol and PutOrCall are empty. Otherwise it builds an OSI
        /// symbol from the underlying, strike, maturity fields and the character code of
        /// PutOrCall's first character (for example 48 for "0"), and asks the parent to register
        /// option L1 data for it.
        /// </summary>
        private void GetOptionL1OnReplaceOrPopulate(BindableOEMessage orderInfo)
        {
            if ( string.IsNullOrEmpty(orderInfo.OptionSymbol) && string.IsNullOrEmpty(orderInfo.PutOrCall))
                return;
            OptionSymbolData symbolData = new OptionSymbolData()
            {
                OSISymbol = MktLibBoHelper.GetOSIFromOptionsFields(orderInfo.Symbol, orderInfo.StrikePrice,
                    orderInfo.MaturityMonthYear, orderInfo.MaturityDay, Convert.ToInt32(orderInfo.PutOrCall[0])),
                Symbol = orderInfo.OptionSymbol
            };
            RegisterSymbolForL1OptionMarketData(symbolData);
        }
        
        /// <summary>
        /// Copies the chosen contract's strike, expiry and option symbol. Put/call 'P' maps to "0"
        /// and any other value maps to "1". The StrikePrice and PutOrCall writes each fire
        /// CheckOptionDesc through the order handler.
        /// </summary>
        public void SetOptionContract(OptionChainData OptChainData, OptionSymbolData OptSymbolData)
        {
            if (OptChainData == null || OptSymbolData == null) return;

            OrderInfo.StrikePrice = OptChainData.StrikePrice;
            OrderInfo.ExpiryDate = OptChainData.Expiry;
            OrderInfo.OptionSymbol = OptChainData.OptionSymbol;
            OrderInfo.PutOrCall = OptSymbolData.PutOrCall == 'P' ? "0" : "1";

            RegisterSymbolForL1OptionMarketData(OptSymbolData);

            // The warning appears only after the values are set and the data is registered, so the
            // contract stays filled in even when that put/call is not permitted.
            if (!string.IsNullOrWhiteSpace(OrderInfo.PutOrCall) && !StaticData.Instance.CmbPutCall.Contains(OrderInfo.PutOrCall))
            {
                this.MessageBox.ShowMessage($"You're not permitted for {(OrderInfo.PutOrCall == "0" ? "Put" : "Call")}", "Error",
                    MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Does nothing unless there is a symbol or an OSI symbol and the parent is an
        /// OptionTicketViewModel.
        /// </summary>
        private void RegisterSymbolForL1OptionMarketData(OptionSymbolData symbolData)
        {
            if ((!string.IsNullOrEmpty(symbolData.Symbol) || !string.IsNullOrEmpty(symbolData.OSISymbol)) && ParentViewModel !=null)
            {
                if (ParentViewModel is OptionTicketViewModel optionViewModel)
                {
                    optionViewModel.RegisterOptionL1Data(symbolData);
                }
            }
        }

        /// <summary>
        /// An empty account leaves only the default entry. Otherwise the relations are filtered by
        /// their "Account" member and the default is appended if none of them has it as Value.
        /// Selvatro is always reset to the default afterwards, even when the account has other
        /// relations.
        /// </summary>
        public void SELVATROChangedAgainstAccount()
        {
            if (OrderInfo.Account == string.Empty)
            {
                SELVATRO.Clear();
                SELVATRO.Add(DefaultSELVATROObj);
                return;
            }
            SELVATRO.Clear();
            SELVATRO.AddRange(StaticData.Instance.CmbSelvatroAccountRelationWith.Where(x => x.GetValue<string>("Account") == OrderInfo.Account));
            if (SELVATRO?.Any(k=>k.GetValue<string>("Value") == defaultSELVATRO) == false)
            {
                SELVATRO.Add(DefaultSELVATROObj);
            }
            OrderInfo.Selvatro = defaultSELVATRO;
        }

        public void ProcessNewValue()
        {
            if (!string.IsNullOrEmpty(OrderInfo.Selvatro))
            {
                // Matches on Name, so a typed value is added only once. Example: account "ACC1"
                // and value "X" add an entry whose RecordID is "ACC1_X".
                if (SELVATRO.Where(x=>x.GetValue<string>("Name") == OrderInfo.Selvatro).Count() == 0)
                {
                    dynamic selvatro = new ExpandoObject();
                    selvatro.Value = OrderInfo.Selvatro;
                    selvatro.Name = OrderInfo.Selvatro;
                    selvatro.Account = OrderInfo.Account;
                    selvatro.RecordID = OrderInfo.Account + "_" + OrderInfo.Selvatro;
                    SELVATRO.Add(selvatro);
                }

            }
        }

        /// <summary>
        /// Account changes share the symbol branch, so both copy Symbol into UnderlyingSymbol and
        /// OptionSymbol. Only a Symbol change resets strike, put/call and expiry. Those resets fire
        /// this handler again through the StrikePrice and PutOrCall cases. The final
        /// CheckOptionDesc therefore sees a strike of 0 and hides the description.
        /// </summary>
        private void OrderInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OrderInfo.Account):
                case nameof(OrderInfo.Symbol):
                    {
                        OrderInfo.UnderlyingSymbol = OrderInfo.Symbol;
                        OrderInfo.OptionSymbol = OrderInfo.Symbol;
                        // "Symbol" looks like placeholder text and is skipped, so it never enters
                        // the recent list.
                        if (OrderInfo.Symbol == "Symbol")
                            return;
                        // Adds a symbol to the front of the recent list only if it is not already
                        // there.
                        if (!string.IsNullOrEmpty(OrderInfo.Symbol) && _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == OrderInfo.Symbol) == null)
                        {
                            _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail() { SymbolTitle = OrderInfo.Symbol});
                        }
                        if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
                        {
                            dynamic linkedSymbolObj = new ExpandoObject();
                            linkedSymbolObj.Symbol = OrderInfo.Symbol;
                        }

                        if (e.PropertyName == nameof(OrderInfo.Symbol))
                        {
                            CheckOptionDesc();
                            OrderInfo.StrikePrice = 0;
                            OrderInfo.PutOrCall = "";
                            OrderInfo.ExpiryDate = DateTime.Now.Date;
                        }
                    }
                    break;
                case nameof(OrderInfo.StrikePrice):
                case nameof(OrderInfo.PutOrCall):
                    {
                        CheckOptionDesc();
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts as a toggle: a call made while the popup is open just closes it. It does nothing
        /// while the symbol is disabled or the symbol and text fields are hidden. Copying the hint
        /// into Symbol fires the order handler's resets.
        /// </summary>
        public void OpenOptionSymbolPopUp(object e)
        {
            if (!IsSymbolEnabled || !IsShowSymbolAndText)
                return;
            OrderInfo.Symbol = SymbolHint;
            if (!string.IsNullOrEmpty(OrderInfo.Symbol))
            {
                if (IsOpen)
                {
                    IsOpen = false;
                    return;
                }

                CheckForSymbolOptionData();
            }
        }

        public void CloseOptionSymbolPopUp()
        {
            IsOpen = false;
            // Closes the popup and sets IsDisposeRequired to true.
            IsDisposeRequired = true;
        }

        private void CheckOptionDesc()
        {
            // All four conditions must hold. Example: symbol "ABC" with strike 0 hides the
            // description, and so does a put/call value that is not in CmbPutCall.
            ShowOptionDesc = !string.IsNullOrEmpty(OrderInfo.Symbol) && OrderInfo.StrikePrice != 0 &&
                             !string.IsNullOrEmpty(OrderInfo.PutOrCall) && StaticData.Instance.CmbPutCall.Contains(OrderInfo.PutOrCall);
        }

        /// <summary>
        /// Commits the typed hint as the symbol. A chain check starts only when the popup is closed
        /// and OK has not already confirmed a selection. An empty symbol closes any open popup.
        /// </summary>
        public void SymbolLostFocus()
        {
            OrderInfo.Symbol = SymbolHint;
            if (!string.IsNullOrEmpty(OrderInfo.Symbol))
            {
                if (IsOpen == false && PopupDataFilled == false)
                {
                    CheckForSymbolOptionData();
                }
            }
            else
            {
                if (IsOpen)
                {
                    IsOpen = false;
                }
            }
        }

        public void SymbolGotFocus(object e)
        {
            // OldSymbol is captured only for routed events while a symbol is present.
            if (e != null && e is RoutedEventArgs && !string.IsNullOrEmpty(OrderInfo.Symbol))
            {
                OldSymbol = OrderInfo.Symbol;
            }
        }

        public void SymbolEditValueChanging(object e)
        {
            if (e != null)
            {
                var eventArgs = e as EditValueChangingEventArgs;
                if (eventArgs is not null)
                {
                    // Stores the editor's previous value as OldSymbol before the new text takes
                    // effect.
                    if (eventArgs.OldValue != null)
                    {
                        OldSymbol = eventArgs.OldValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the popup as filled, so SymbolLostFocus does not reopen it until SearchSymbol
        /// resets the flag.
        /// </summary>
        public void OK()
        {
            IsOpen = false;
            PopupDataFilled = true;
        }

        public void ClearOptionsField()
        {
            // The option fields are cleared only while the symbol and text fields are shown.
            if (IsShowSymbolAndText)
            {
                OrderInfo.OptionSymbol = "";
                OrderInfo.StrikePrice = 0;
                OrderInfo.ExpiryDate = DateTime.Now.Date;
                OrderInfo.PutOrCall = "";
            }
        }
        /// <summary>
        /// Mirrors the parent's property changes into this view model. The first switch handles
        /// ticket, order and account state. The second switch applies only to entry-configuration
        /// parents and copies their settings flags.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel == null)
                return;

          switch (e.PropertyName)
            {
                case "OpenTicketCommandDetails":
                    if (ParentViewModel is ISupportOpenTicketCommand supportOpenTicketCommand)
                        SetOpenTicketCommandField(supportOpenTicketCommand.OpenTicketCommandDetails);
                    break;
                case nameof(IOrderAwareViewModel.OrderInfo):
                    if (ParentViewModel is IOrderAwareViewModel orderAware)
                        UpdateOrderInfo(orderAware.OrderInfo);
                    break;
                // nameof(TicketType) yields "TicketType", which matches the parent's property
                // name. Only the Embedded value is applied, and it also locks the symbol field.
                case nameof(TicketType):
                    if (ParentViewModel is OptionTicketViewModel stockTicketVm && stockTicketVm.TicketType == ENTicketType.Embedded)
                    {
                        TicketType = stockTicketVm.TicketType;
                        IsSymbolEnabled = false;
                    }
                    break;
                case nameof(OptionTicketViewModel.TicketOperation):
                    if (ParentViewModel is OptionTicketViewModel stockTicket && stockTicket.TicketOperation == ENTicketOperations.ClearFields)
                    {
                        ClearFields();
                    }
                    break;
                // These names are this class's own property names, used to match the parent's
                // properties of the same names. The account list is refiltered only when a firm is
                // set and the firm list is not empty. An account is kept only if its Booth equals
                // the firm and its ID is in FirmAccount.
                case nameof(FirmAccount):
                case nameof(FilteredFirm):
                    if (ParentViewModel is OptionTicketViewModel stockTicketdetails)
                    {
                        FirmAccount = stockTicketdetails.FirmAccount;
                        FilteredFirm = stockTicketdetails.FilteredFirm;
                        if (!string.IsNullOrEmpty(FilteredFirm) && FirmAccount.Any())
                        {
                            cmbAccounts.Clear();
                            cmbAccounts.AddRange(StaticData.Instance.CmbAccounts.Where(item => 
                                item.GetValueOrDefault("Booth","") == FilteredFirm && FirmAccount.Contains(item.GetValueOrDefault("ID", ""))));
                        }
                    }
                    break;
            }

            if (ParentViewModel is IEntryConfigurationAwareViewModel entryConfigurationAware)
            {
                switch (e.PropertyName)
                {
                    case nameof(IEntryConfigurationAwareViewModel.TicketSettings):
                        ts = entryConfigurationAware.TicketSettings;
                        break;
                    case nameof(OptionQuickEntryViewModel.IsModify):
                        IsModify = entryConfigurationAware.IsModify;
                        break;
                    case nameof(OptionQuickEntryViewModel.ForceSide):
                        ForceSide = entryConfigurationAware.ForceSide;
                        break;
                    case nameof(IEntryConfigurationAwareViewModel.IsShowSymbolAndText):
                        IsShowSymbolAndText = entryConfigurationAware.IsShowSymbolAndText;
                        break;
                    case nameof(IEntryConfigurationAwareViewModel.IsConfirmationMessageboxAllowed):
                        IsConfirmationMessageboxAllowed = entryConfigurationAware.IsConfirmationMessageboxAllowed;
                        break;
                    // Order creation is gated by the market-watch window permission only when the
                    // parent is itself hosted in an options market watch.
                    case nameof(OptionQuickEntryViewModel.ParentViewModel):
                        if (ParentViewModel != null)
                        {
                            if (ParentViewModel is OptionTicketViewModel optionTicketViewModel &&
                                optionTicketViewModel.ParentViewModel is OptionsMarketWatchViewModel optionsMarketWatch)
                                IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable(
                                    "OptionsMarketWatchWindow", "IsOrderCreationAllowed");
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Entering modify mode stores a snapshot of the current values in OldOEMessage and
        /// switches the message tags to the modify pair. Leaving it restores the same new-order
        /// pair that Initialize and SendOrder use.
        /// </summary>
        public void OnIsModifyChanged()
        {
            if (IsModify)
            {
                OrderInfo.MessageTag = 510;
                OrderInfo.SubMessageTag = 71;
                IDictionary<string, object> oldOEMessage = new ExpandoObject();
                UIHelper.ValidateFeildsAndFillData(ref oldOEMessage, BindableOEMessage.properties, OrderInfo, false, 0.00M, false, false, true);
                OldOEMessage = oldOEMessage;
                // Routes are reloaded only when the order's current destination is missing from
                // them and the account is known, so an existing replace keeps a selectable route.
                if (!Routes.Any(k=>k.GetValue<string>("Value") == OrderInfo.Destination) &&
                    StaticData.Instance.CmbAccounts.Contains(OrderInfo.Account))
                {
                    var cmbAccObj = StaticData.Instance.CmbAccounts[OrderInfo.Account];
                    Routes.Clear();
                    Routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account,
                        DestinationType.Option, cmbAccObj != null ? cmbAccObj.GetValue<string>("Booth") : ""));
                }
            }
            else
            {
                OrderInfo.MessageTag = 68;
                OrderInfo.SubMessageTag = 0;
            }
        }

        /// <summary>
        /// An empty account clears both the routes and the destination. Otherwise the option routes
        /// are loaded for the account's booth, and the settings' default route is used only if it
        /// is in that list. Example: if the default is "R1" and the routes do not include "R1", the
        /// destination becomes empty.
        /// </summary>
        public void RoutesAgainstAccount()
        {
            if (OrderInfo.Account == string.Empty)
            {
                Routes.Clear();
                OrderInfo.Destination = "";
                return;
            }
            var account =
                StaticData.Instance.CmbAccounts.FirstOrDefault(p => p.GetValue<string>("ID") == OrderInfo.Account);
            Routes.Clear();
            Routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account,
                DestinationType.Option, account != null ? account.GetValue<string>("Booth") : ""));
            OrderInfo.Destination = string.IsNullOrEmpty(ts.DefaultRoute) || !Routes.Any(k=>k.GetValue<string>("Value") == ts.DefaultRoute) ?
                string.Empty : ts.DefaultRoute;
        }

        public void Initialize()
        {
            _logger.Info("{Class} : {Method}, Initializing Data.", nameof(OptionQuickEntryViewModel), nameof(Initialize));

            // A fresh collection on each call keeps the price types from being added twice when
            // the parent changes.
            PriceTypeSource = new ObservableCollection<string>();
            GetPriceType();
            SendBUYOpenkey = OptionTicketSetting.SendBUYOpenkey;
            SendBUYClosekey = OptionTicketSetting.SendBUYClosekey;
            SendSELLOpenkey = OptionTicketSetting.SendSELLOpenkey;
            SendSELLClosekey = OptionTicketSetting.SendSELLClosekey;
            ClearFieldskey = OptionTicketSetting.ClearFieldskey;

            if (OrderInfo == null)
            {
                // Creates a message when the parent supplied none, so the code below never writes
                // to a null order.
                UpdateOrderInfo(new BindableOEMessage());
            }
            // ClearFields may return early when permissions are off. The message tags are still
            // set to the new-order pair in that case.
            ClearFields();
            OrderInfo.MessageTag = 68;
            OrderInfo.SubMessageTag = 0;
        }

        /// <summary>
        /// Does nothing at all when order creation or the option ticket is not allowed. In modify
        /// mode only quantity and price are reset, so the order under replacement keeps its other
        /// fields.
        /// </summary>
        public void ClearFields()
        {
            _logger.Info("{Class} : {Method}, Clear the inserted values.", nameof(OptionQuickEntryViewModel), nameof(ClearFields));
            if (!IsOrderCreationAllowed)
                return;
            if (!IsOptionTicketAllowed)
                return;
            OrderInfo.CompleteQty = ts.DefaultQty;
            OrderInfo.Price = 0.00M;
            if (!IsModify)
            {
                if (!ForceSide)
                {
                    OrderInfo.Side = "";
                }

                // An embedded ticket keeps its symbol and asks the parent to clear its L1 option
                // data. When the parent is itself running a ClearFields operation, this falls
                // through to the symbol-clearing branch instead, unless ForceSide is set.
                if (TicketType == ENTicketType.Embedded && ParentViewModel is OptionTicketViewModel optionTicketViewModel &&
                    optionTicketViewModel.TicketOperation != ENTicketOperations.ClearFields)
                {
                    optionTicketViewModel.ClearL1OptionData();
                }
                else if(!ForceSide)
                {
                    OrderInfo.Symbol = "";
                    SymbolHint = "";
                }
                OrderInfo.Account = "";
                OrderInfo.Destination = "";
                OrderInfo.CommType = "\0";
                OrderInfo.CustomerOrFirm = "";
                OrderInfo.CoveredOrUncovered = "";
                OrderInfo.Selvatro = ts.DefaultSELVATRO;
                OrderInfo.ExecBroker = "";
                OrderInfo.Text = "";
                // SetDefaults runs after the blanks above and overwrites quantity, order type,
                // TIF, route, account, covered/uncovered, customer/firm and Selvatro from the
                // settings. Only fields with no default stay blank.
                SetDefaults();
                ClearOptionsField();
            }
        }

        /// <summary>
        /// Returns without changes when there are no settings. Order type, TIF and customer/firm
        /// fall back to "2", "0" and "0" only when the static lists contain those codes; otherwise
        /// they become empty. Example: an empty DefaultOrdType with "2" present gives "2".
        /// </summary>
        private void SetDefaults()
        {
            if (this.ts == null) return;
            OrderInfo.CompleteQty = this.ts.DefaultQty;
            OrderInfo.OrdType = string.IsNullOrEmpty(ts.DefaultOrdType) ? (StaticData.Instance.CmbOptionOrderTypes.Contains("2") ? "2" : "") : ts.DefaultOrdType;

            OrderInfo.TimeInForce = string.IsNullOrEmpty(ts.DefaultTIF) ? (StaticData.Instance.CmbOptionTIF.Contains("0") ? "0" : "") : ts.DefaultTIF;

            OrderInfo.Destination = this.ts.DefaultRoute;
            OrderInfo.Account = this.ts.DefaultAccount;
            OrderInfo.CoveredOrUncovered = this.ts.DefaultCovUncov;
            OrderInfo.CustomerOrFirm = string.IsNullOrEmpty(ts.DefaultCustFirm) ? (StaticData.Instance.CmbCustomerOrFirm.Contains("0") ? "0" : "") : ts.DefaultCustFirm;
            OrderInfo.Selvatro = string.IsNullOrEmpty(ts.DefaultSELVATRO) ? defaultSELVATRO : ts.DefaultSELVATRO;
        }

        /// <summary>
        /// Shows the wait indicator, opens the popup and requests an option-chain data check in one
        /// step.
        /// </summary>
        private void CheckForSymbolOptionData()
        {
            IsWaitIndicatorVisible = true;
            IsOpen = true;
            IsCheckForOptionChainData = true;
        }

        /// <summary>
        /// Merges command details into the order, and a null field usually keeps the current value.
        /// Quantity, complete quantity, price and strike default to 0, while open/close, put/call
        /// and expiry are always overwritten. Symbol is written before strike, put/call and expiry
        /// on purpose, because its change handler resets those three fields.
        /// </summary>
        public void SetOpenTicketCommandField(OpenTicketCommandDetails openTicketCommandDetails)
        {
            if (openTicketCommandDetails == null) return;
           
            OrderInfo.OrderQty = (long)(openTicketCommandDetails.Quantity ?? 0);
            OrderInfo.OpenClose = openTicketCommandDetails.OpenClose;
            OrderInfo.CompleteQty = (decimal)(openTicketCommandDetails.CompleteQty ?? 0);
            OrderInfo.Symbol = openTicketCommandDetails.Symbol ?? OrderInfo.Symbol;
            SymbolHint = OrderInfo.Symbol;
            OrderInfo.StatusDesc = openTicketCommandDetails.StatusDesc ?? OrderInfo.StatusDesc;
            OrderInfo.Price = Convert.ToDecimal(openTicketCommandDetails.Price ?? 0);
            OrderInfo.StrikePrice = Convert.ToDecimal(openTicketCommandDetails.StrikePrice ?? 0);
            OrderInfo.Account = openTicketCommandDetails.Account ?? OrderInfo.Account;
            OrderInfo.CommType = openTicketCommandDetails.CommType ?? OrderInfo.CommType;
            OrderInfo.Destination = openTicketCommandDetails.Destination ?? OrderInfo.Destination;
            OrderInfo.Side = openTicketCommandDetails.Side ?? OrderInfo.Side;
            OrderInfo.TimeInForce = openTicketCommandDetails.TimeInForce ?? OrderInfo.TimeInForce;
            OrderInfo.OrdType = openTicketCommandDetails.OrderType ?? OrderInfo.OrdType;
            // Customer/firm and covered/uncovered arrive as numeric character codes and become
            // one-character strings. Example: 48 becomes "0".
            OrderInfo.CustomerOrFirm = (openTicketCommandDetails.CustomerOrFirm != null) ? Char.ConvertFromUtf32(Convert.ToInt32(openTicketCommandDetails.CustomerOrFirm)) : OrderInfo.CustomerOrFirm;
            OrderInfo.CoveredOrUncovered = (openTicketCommandDetails.CoveredOrUncovered != null) ? Char.ConvertFromUtf32(Convert.ToInt32(openTicketCommandDetails.CoveredOrUncovered)) : OrderInfo.CoveredOrUncovered;
            OrderInfo.Selvatro = openTicketCommandDetails.Selvatro ?? OrderInfo.Selvatro;
            OrderInfo.Text = openTicketCommandDetails.Text ?? OrderInfo.Text;
            OrderInfo.ExecBroker = openTicketCommandDetails.ExecBroker ?? OrderInfo.ExecBroker;
            OrderInfo.PutOrCall = Char.ConvertFromUtf32(Convert.ToInt32(openTicketCommandDetails.PutOrCall));
            OrderInfo.MaturityMonthYear = openTicketCommandDetails.MaturityMonthYear ?? OrderInfo.MaturityMonthYear;
            OrderInfo.MaturityDay = openTicketCommandDetails.MaturityDay ?? OrderInfo.MaturityDay;
            OrderInfo.ExpiryDate = openTicketCommandDetails.ExpiryDate;
            // ForceSide stays on only when the command also supplies a side to force.
            this.ForceSide = (openTicketCommandDetails.ForceSide ?? this.ForceSide) && !string.IsNullOrEmpty(openTicketCommandDetails.Side);
            // Makes sure the command's Selvatro value appears in the Selvatro list.
            ProcessNewValue();
            if (OrderInfo.StatusDesc == "Manual Cxl" || OrderInfo.StatusDesc == "Rejected")
            {
                OrderInfo.Text = string.Empty;
            }
            if (openTicketCommandDetails.UnderlyingObject is PositionWithMKTDataObject)
            {
                // A position source hides the symbol and text fields only when it comes from the
                // option-position window.
                IsShowSymbolAndText = !(openTicketCommandDetails.SourceType == WindowSourceType.OptionPosition);
            }
            else
            {
                if (openTicketCommandDetails.UnderlyingObject is Order order)
                {
                    LibBOOrderInfo = order;
                }
            }

            // The command's modify flag wins. When it is null, the current mode is kept.
            bool isModify = openTicketCommandDetails.IsModify ?? IsModify;
            if (isModify)
            {
                OrderInfo.QOrderID = openTicketCommandDetails.OrderID ?? OrderInfo.QOrderID;
            }
            GetOptionL1OnReplaceOrPopulate(OrderInfo);
            // The market-watch source locks the symbol and reapplies the setting defaults over the
            // merged command values.
            if (openTicketCommandDetails.SourceType == WindowSourceType.OptionsMarketWatch)
            {
                IsSymbolEnabled = false;
                SetDefaults();
            }
            else
            {
                IsSymbolEnabled = !isModify;
            }
            // IsModify is assigned last, so OnIsModifyChanged takes its snapshot and reloads
            // routes from the fully merged order.
            IsModify = isModify;
        }

        /// <summary>
        /// Resolves the message box service from parent view models first.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox => this.GetService<ICustomMessageBoxService>();

        #region Order

        /// <summary>
        /// Returns true if any of quantity, price, stop price or max floor differs. A null original
        /// returns false, which SendOrder treats as "not modified" in modify mode. Example: equal
        /// quantities with prices of 1.50 and 1.55 give true.
        /// </summary>
        public bool CheckOrderModified()
        {
            if (LibBOOrderInfo == null)
                return false;
            return !(LibBOOrderInfo.CompleteQty == OrderInfo.CompleteQty &&
            (decimal)LibBOOrderInfo.Price == OrderInfo.Price &&
            (decimal)LibBOOrderInfo.StopPx == OrderInfo.StopPx &&
            LibBOOrderInfo.MaxFloor == OrderInfo.MaxFloor);
        }

        public void SendOrder(bool bMessageBoxshown = false)
        {
            try
            {
                _logger.Info("{Class} : {Method}, Sending Order to OE.", nameof(OptionQuickEntryViewModel), nameof(SendOrder));
                // Uses the display name of the selected combo item and falls back to the raw
                // account or destination code when no item is selected.
                OrderInfo.ClientID = (cmbAccountSelected as ExpandoObject)?.GetValueOrDefault<String>("Name", OrderInfo.Account);
                OrderInfo.DestinationDesc = (SelectedRoute as ExpandoObject)?.GetValueOrDefault<String>("Name", OrderInfo.Destination);
                OrderInfo.IsOptionTrade = true;

                if (IsSymbolEnabled)
                    OrderInfo.Symbol = SymbolHint;

                bool isValid = true;
                // The options string is built before ClearingFirm is copied, and both take their
                // value from the same Selvatro.
                OrderInfo.OptionsFields = FillOptionsFields(OrderInfo);
                OrderInfo.ClearingFirm = OrderInfo.Selvatro;
                if (IsModify)
                {
                    isValid = CheckOrderModified();
                }
                else
                {
                    OrderInfo.MessageTag = 68;
                    OrderInfo.SubMessageTag = 0;
                }
                if (isValid)
                {
                    // Detects a pegged order from the price label set in PriceType_ValueChanged,
                    // not from PriceType itself.
                    bool isPeggedOrder = PriceControlText == "Peg To Ask" ||
                                      PriceControlText == "Peg To Bid" ||
                                      PriceControlText == "Peg To Last";
                    decimal lastTraded = default(decimal);
                    if (isPeggedOrder)
                    {
                        // The reference price is read from QuoteInfo at send time and is not
                        // null-checked here. If no quote has been received, this throws, and the
                        // catch below logs the failure and shows it to the user.
                        switch (PriceControlText)
                        {
                            case "Peg To Ask":
                                lastTraded = Convert.ToDecimal(QuoteInfo.Ask);
                                break;
                            case "Peg To Bid":
                                lastTraded = Convert.ToDecimal(QuoteInfo.Bid);
                                break;
                            case "Peg To Last":
                                lastTraded = Convert.ToDecimal(QuoteInfo.DisplayLast);
                                break;
                        }
                    }
                    OrderManagerResponse result;
                    if (!IsModify)
                    {
                        // The send and replace argument lists differ: send passes an extra empty
                        // string before the peg flag. Keep each position in step with the
                        // OrderManager method named in Command.
                        result = OrderManager.Instance.PerformAction(new CommandInfo()
                        {
                            Command = nameof(OrderManager.SendOptionOrder),
                            Args = new object[] {OrderInfo, this.MessageBox, this.IsConfirmationMessageboxAllowed, 
                            this.ts, String.Empty, isPeggedOrder , lastTraded} 
                        });
                    }
                    else
                    {
                        result = OrderManager.Instance.PerformAction(new CommandInfo()
                        {
                            Command = nameof(OrderManager.ReplaceOptionOrder),
                            Args = new object[] {OrderInfo, this.MessageBox, this.IsConfirmationMessageboxAllowed,
                            this.ts, isPeggedOrder , lastTraded}
                        });
                    }

                    // Both a successful result and an unconfirmed result go to CloseModfiy. Any
                    // other result leaves the ticket open as it is.
                    if (OrderManagerResponse.OrderSuccessfull == result)
                    {
                        this.CloseModfiy(result);
                    }
                    if (OrderManagerResponse.OrderNotConfirm == result)
                    {
                        this.CloseModfiy(result);
                    }
                }
                else
                {
                    this.MessageBox.ShowMessage("Kindly Modify this order to proceed", "Error", MessageButton.OK,
                        MessageIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                this.MessageBox?.ShowMessage(ex.Message, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Builds a pipe-delimited key=value string that starts and ends with "|". Only
        /// MaturityMonthYear is read from the parameter; the other fields come from the OrderInfo
        /// property, which SendOrder passes as the parameter anyway. Example: Selvatro "X", option
        /// symbol "ABC" and open/close 'O' start the string as "|4=X|5=ABC|77=O|".
        /// </summary>
        private string FillOptionsFields(BindableOEMessage orderInfo)
        {

            return $"|4={OrderInfo.Selvatro}|5={OrderInfo.OptionSymbol}|77={OrderInfo.OpenClose}" +
                   $"|200={orderInfo.MaturityMonthYear}|201={OrderInfo.PutOrCall}|202={OrderInfo.StrikePrice}" +
                   $"|203={OrderInfo.CoveredOrUncovered}|204={OrderInfo.CustomerOrFirm}" +
                   $"|205={OrderInfo.MaturityDay}|";
        }

        /// <summary>
        /// The window closes only after a successful modify, when a window service exists and the
        /// parent is not a Level II view. Every other case, including an unconfirmed modify, closes
        /// the parent's flyout if there is one.
        /// </summary>
        private void CloseModfiy(OrderManagerResponse orderResponse)
        {
            if (IsModify && orderResponse == OrderManagerResponse.OrderSuccessfull && WindowService != null && !(ParentViewModel is LevelIIViewModel))
            {
                WindowService.Close();
            }
            else if (ParentViewModel is ISupportFlyout flyoutViewModel)
            {
                if (flyoutViewModel.FlyoutViewModel != null)
                    flyoutViewModel.FlyoutViewModel.IsOpen = false;
            }
        }

        private void SendLocateRequest(ServerResponse response, string symbol)
        {
            // A Yes answer sends the locate request for the account and then resends the order.
            MessageResult result = MessageBox.ShowMessage(response.Message, "Locate Information", MessageButton.YesNo, MessageIcon.Question);
            if (result == MessageResult.Yes)
            {
                OrderManager.Instance.PerformAction(new CommandInfo() { Args = new object[] { symbol, response,OrderInfo.Account }, Command = nameof(OrderManager.SendLocateRequest) });
                this.SendOrder(true);
            }
        }

        /// <summary>
        /// Maps "1" to "Buy" and "2" to "Sell". Every other value, including null, becomes "Short".
        /// </summary>
        private string GetSide(string side)
        {
            if (side == "1")
                return "Buy";
            if (side == "2")
                return "Sell";
            return "Short";
        }

        #endregion

        #region Linking

        private void SubscribeForLinked(string color)
        {
             // Throttle waits for 500 ms of quiet and then passes on only the latest update.
             // DistinctUntilChanged drops repeats, and updates are handled on the dispatcher so
             // that bound properties change on the UI thread.
             this.linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Subscribe(updates =>
                {
                    if (updates != null)
                    {
                        // Updates carrying "Default" are ignored, and so are updates for the
                        // symbol already shown, which avoids resetting the option fields for
                        // nothing.
                        if (updates.GetValueOrDefault("Symbol", "") != "Default")
                        {
                            string symbol = updates.GetValueOrDefault("Symbol",(string)null);
                            if (symbol == OrderInfo.Symbol)
                                return;
                            OrderInfo.Symbol = symbol;
                            SymbolHint = symbol;
                        }
                    }
                });
        }
        private void UnSubscribeForLinked()
        {
            // Returns early when no link color is set, so no link was ever made.
            if (string.IsNullOrEmpty(selectedColor))
                return;
            linkedWindowSubscription?.Dispose();
            this._logger.Info("{Class} : {Method}, Un-Link Ticket window with color code {selectedColor}.",
            nameof(OptionQuickEntryViewModel), nameof(UnSubscribeForLinked), selectedColor);
        }

        #endregion

        #region Buttons

        public void Send()
        {
            this.SendOrder();
        }
        /// <summary>
        /// Every guard must pass: not modifying, order creation allowed, option ticket allowed, and
        /// a forced side equal to "1". QOrderID is reset to 0 before sending. The other side
        /// buttons follow the same pattern.
        /// </summary>
        public void SendBUYOpen()
        {
            if (IsModify)
                return;
            if (!IsOrderCreationAllowed)
                return;
            if (!IsOptionTicketAllowed)
                return;
            if (ForceSide && OrderInfo.Side != "1")
                return;
            OrderInfo.Side = "1";
            OrderInfo.QOrderID = 0;
            OrderInfo.OpenClose = 'O';
            SendOrder();
        }

        public void SendBUYClose()
        {
            if (IsModify)
                return;
            if (!IsOrderCreationAllowed)
                return;
            if (!IsOptionTicketAllowed)
                return;
            if (ForceSide && OrderInfo.Side != "1")
                return;
            OrderInfo.Side = "1";
            OrderInfo.QOrderID = 0;
            OrderInfo.OpenClose = 'C';
            SendOrder();
        }

        public void SendSELLOpen()
        {
            if (IsModify)
                return;
            if (!IsOrderCreationAllowed)
                return;
            if (!IsOptionTicketAllowed)
                return;
            // A forced sell side can be "2" or "5", but this button always sends "2".
            if (ForceSide && OrderInfo.Side != "2" && OrderInfo.Side != "5")
                return;
            OrderInfo.Side = "2";
            OrderInfo.QOrderID = 0;
            OrderInfo.OpenClose = 'O';
            SendOrder();
        }

        public void SendSELLClose()
        {
            if (IsModify)
                return;
            if (!IsOrderCreationAllowed)
                return;
            if (!IsOptionTicketAllowed)
                return;
            if (ForceSide && OrderInfo.Side != "2" && OrderInfo.Side != "5")
                return;
            OrderInfo.Side = "2";
            OrderInfo.QOrderID = 0;
            OrderInfo.OpenClose = 'C';
            SendOrder();
        }

        public void SendShortSELL()
        {
            if (IsModify)
                return;
            if (!IsOrderCreationAllowed)
                return;
            if (!IsOptionTicketAllowed)
                return;
            // Only this button leaves OpenClose as it was, so the value from the previous order or
            // command is sent again.
            if (ForceSide && OrderInfo.Side != "5")
                return;
            OrderInfo.Side = "5";
            OrderInfo.QOrderID = 0;
            SendOrder();
        }

        /// <summary>
        /// Cancels the Level II view's linked order, and does so only when the parent is a Level II
        /// view.
        /// </summary>
        public void CancelOrder()
        {
            if (ParentViewModel is LevelIIViewModel levelIIViewModel)
            {
                CommandInfo command = new CommandInfo()
                {
                    Command = nameof(OrderManager.CancelOrder),
                    Args = new object[] { levelIIViewModel.LinkedOrderInfo, MessageBox, true }
                };
                OrderManager.Instance.PerformAction(command);
            }
        }

        public void LoadPosition()
        {
            // Uses the absolute executed quantity. Example: -300 gives 300, and a missing position
            // gives 0.
            OrderInfo.CompleteQty = Math.Abs(_Position?.ExecQty ?? 0);
        }
        public void ChangeColor(RoutedEventArgs args)
        {
        }

        #endregion

        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            // Adds the advanced-options flag to the base state, so the panel's expanded state is
            // saved.
            state.IsShowAdvancedOptions = IsShowAdvancedOptions;
            return state;
        }
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // A state saved without the flag restores it as false.
            IsShowAdvancedOptions = state.GetValueOrDefault("IsShowAdvancedOptions", false);
        }

    }
}
