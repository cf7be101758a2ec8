/*
 * Drives a Level II window: one quote row whose symbol sets which market data is streamed, with
 * live bid and ask books beneath it. When the symbol changes, the old quote, MER and book
 * subscriptions are torn down and new ones are registered. A background task gathers the book
 * sources and an open-orders source, then FetchL2Data runs two sorted pipelines on a private
 * scheduler thread and replays their changes into L2BidData and L2AskData under locks that the
 * view also takes. The class also handles cancel and modify commands, bump-button and
 * time-and-sales panel widths that resize the parent window, color linking, the window title, and
 * saved state. Closing must run to detach its handlers and subscriptions.
 */
namespace Client.UI.ViewModels
{
    using Client.Communication;
    using Client.Global;
    using Client.Global.CustomCollections;
    using Client.Global.Enums;
    using Client.Global.Extensions;
    using Client.Global.Helper;
    using Client.LibBO.DTOs;
    using Client.LibBO.Transactional;
    using Client.MktLibBO.BusinessObjects;
    using SymbolData = Client.MktLibBO.BusinessObjects.SymbolData;
    using Client.Providers;
    using Client.Providers.Interfaces;
    using Client.Providers.Utilities;
    using Client.Services.Interfaces;
    using Client.Services.Services;
    using Client.UI.CustomEvents;
    using Client.UI.Data;
    using Client.UI.Interfaces;
    using Client.UI.Managers;
    using Client.UI.Services;
    using Client.UI.Settings;
    using Client.UI.Views;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Mvvm.UI;
    using DevExpress.Xpf.Core.ConditionalFormatting;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using DynamicData;
    using DynamicData.Binding;
    using NLog;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    [POCOViewModel]
    public class LevelIIViewModel : StateAwareViewModel, ISupportParentViewModel, ISupportOpenTicketCommand, IOrderAwareViewModel, IEntryConfigurationAwareViewModel, IQuoteAwareViewModel, IChildOrderAwareViewModel, IDefaultInputBinding, ISupportWindowTitle, ITicketFontSetting
    {
        /// <summary>
        /// Shared logger category for the UI; every public action and teardown step below writes an
        /// Info line through it.
        /// </summary>
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Feeds ConnectionState from the level-one provider; disposed in Closing.
        /// </summary>
        private IDisposable connectionStateSubscription;

        /// <summary>
        /// Serializes account-change handling in OnOrderInfoPropertyChanged, so an
        /// unsubscribe/resubscribe pair is never interleaved with another.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Taken by the bid pipeline while it mutates L2BidData, and registered with
        /// EnableCollectionSynchronization so the view takes the same lock when it reads.
        /// </summary>
        private readonly object _bidLock = new object();

        /// <summary>
        /// Same role as _bidLock, for L2AskData and the ask pipeline.
        /// </summary>
        private readonly object _askLock = new object();

        /// <summary>
        /// Every book source known for the current symbol, keyed by QueryKey; UpdateBookExchange
        /// finds a source here by the menu command key. Cleared in UnregisterSymbol.
        /// </summary>
        private ConcreteKeyedCollection<string, SymbolData> l2SymbolDatas = new ConcreteKeyedCollection<string, SymbolData>(x => x.QueryKey);

        /// <summary>
        /// Single background thread shared by both L2 pipelines. UnRegisterL2Data disposes it and
        /// creates a new one, because a disposed EventLoopScheduler cannot be reused.
        /// </summary>
        private EventLoopScheduler scheduler = new EventLoopScheduler();

        /// <summary>
        /// Book sources currently streamed into the grids; FetchL2Data and UnRegisterL2Data always
        /// take this whole set.
        /// </summary>
        public HashSet<SymbolData> SubscribedData { get; set; } = new HashSet<SymbolData>();

        /// <summary>
        /// Cancel candidates from CancelAllOpenOrders, kept so CancelOrderConfiramtionResult can
        /// filter them after the popup closes.
        /// </summary>
        public virtual List<Order> Orderlist { get; set; } = new List<Order>();

        /// <summary>
        /// Last cancel command requested; the popup result and CancelOpenOrders read it later as
        /// the command sent to OrderManager.
        /// </summary>
        public virtual string CommandType { get; set; } = "";

        /// <summary>
        /// A POCO view model overrides a virtual service property whose getter returns null, so the
        /// service is resolved at run time; OpenConfirmationPopupWindow uses it to find the owner
        /// window.
        /// </summary>
        public virtual ICurrentWindowService WindowService => null;

        /// <summary>
        /// Set in the constructor to L2HBAlignment.Left, and its twin below to Right.
        /// </summary>
        public virtual object HBParamLeft { get; set; }

        public virtual object HBParamRight { get; set; }

        /// <summary>
        /// Set only by OnWidthLeftChanged: true while the left bump panel has a non-zero width.
        /// </summary>
        public virtual bool ExpandToLeft { get; set; }

        public virtual bool ExpandToRight { get; set; }

        /// <summary>
        /// Hidden when WidthLeft is "0", Visible otherwise; ShowHotButtonToLeft reads it together
        /// with ExpandToLeft.
        /// </summary>
        public virtual Visibility ShowAtLeft { get; set; }

        public virtual Visibility ShowAtRight { get; set; }

        /// <summary>
        /// Widths are kept as strings, with "0" meaning collapsed; they are saved and restored
        /// through GetState and SetState.
        /// </summary>
        public virtual string WidthLeft { get; set; }

        public virtual string WidthRight { get; set; }

        /// <summary>
        /// Either the latest lookup result from SearchSymbol or the recent-symbol list from
        /// ShowRecentSubscribedSymbols.
        /// </summary>
        public virtual IList<SymbolLookupDetail> MruList { get; set; }

        public virtual string TnsWindowWidthRight { get; set; }

        /// <summary>
        /// Holds exactly one L1Quote, the same object as QuoteInfo; code elsewhere reads it through
        /// First().
        /// </summary>
        public virtual ObservableCollection<L1Quote> QuotesData { get; set; }

        /// <summary>
        /// Read-through to the shared L2 settings, so ticket settings follow any change made there.
        /// </summary>
        public virtual TicketSettings TicketSettings
        {
            get { return L2Settings.TicketSettings; }
        }

        public virtual L2Settings L2Settings { get; set; }

        public virtual FontSettings FontSettings { get; set; }

        /// <summary>
        /// Arrow shown on the left bump button; OnWidthLeftChanged swaps it between left and right
        /// images as the panel opens and closes.
        /// </summary>
        public virtual ImageSource CollaspeLeft { get; set; } = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/left_arrow.png"));

        public virtual ImageSource CollaspeRight { get; set; } = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/right_arrow.png"));

        /// <summary>
        /// Toggled by ShowTnsWindowToRight; Onload widens the parent when a restored state leaves
        /// it Visible.
        /// </summary>
        public virtual Visibility ShowLinkedTnsView { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Cleared on every symbol change; SetOpenTicketCommandField adds the ticket's Order when
        /// one is supplied.
        /// </summary>
        public virtual ObservableCollection<Order> LinkedOrderInfo { get; set; } = new ObservableCollection<Order>();

        public virtual object ParentViewModel { get; set; }

        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }

        /// <summary>
        /// Always false for this view model.
        /// </summary>
        public virtual bool IsShowSymbolAndText
        {
            get { return false; }
        }

        public virtual bool IsModify { get; set; }

        public virtual bool ForceSide { get; set; }

        /// <summary>
        /// Emits true when the previous symbol's quote is dropped, so bound entry fields can clear
        /// themselves.
        /// </summary>
        public virtual Subject<bool> RequestClearFields { get; set; }

        /// <summary>
        /// Order-entry message. Its Symbol mirrors the quote row, and a change to its Account
        /// rebuilds the open-orders subscription in OnOrderInfoPropertyChanged.
        /// </summary>
        public virtual BindableOEMessage OrderInfo { get; set; }

        public IMessageBoxService MessageBoxService { get; private set; }

        /// <summary>
        /// One checkable entry per selectable book source; RegisterSymbol puts the open-orders
        /// entry first.
        /// </summary>
        public virtual ObservableCollection<CheckItemInfo> L2ContextMenuOptions { get; set; } = new ObservableCollection<CheckItemInfo>();

        /// <summary>
        /// Bid pipeline built by FetchL2Data and disposed in UnRegisterL2Data; the ask subscription
        /// below follows the same life cycle.
        /// </summary>
        public IDisposable L2DataBidSubscription { get; set; }

        public IDisposable L2DataAskSubscription { get; set; }

        public IDisposable OpenOrderSubscription { get; set; }

        /// <summary>
        /// Continuous open-orders query from the latest GetOpenOrderSymbolData call.
        /// </summary>
        public virtual QueryRequest L2OpenOrderQuery { get; set; }

        /// <summary>
        /// Integer form of the level-one provider's connection state, updated on the dispatcher.
        /// </summary>
        public virtual int ConnectionState { get; set; }

        /// <summary>
        /// Same object as QuotesData[0]; ClearQuotesData replaces both together and moves the
        /// property-changed handler across.
        /// </summary>
        public L1Quote QuoteInfo { get; set; }

        /// <summary>
        /// Formatting rules built from L2Settings; rebuilt whenever the tier colors change.
        /// </summary>
        public virtual FormatInfoCollection predefinedFormats { get; set; } = new FormatInfoCollection();

        /// <summary>
        /// Receives the composed title together with the parent's WindowTitle in SetWindowTitle.
        /// </summary>
        public virtual string BaseTitle { get; set; }

        public virtual string WindowTitle { get; set; }

        public virtual bool IsConfirmationMessageboxAllowed { get; set; }
        
        /// <summary>
        /// Go mode taken from a global shortcut, or from the shortcut settings when the gesture has
        /// none.
        /// </summary>
        public virtual string LoadGoMode { get; set; }

        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        /// <summary>
        /// Latest hint typed; compared with _symbolSearching after each lookup to decide whether
        /// another lookup is needed.
        /// </summary>
        private string _lastSymbolHint = "";
        private string _symbolSearching = "";
        /// <summary>
        /// Symbols registered in this window, newest first, with no duplicate titles.
        /// </summary>
        private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new List<SymbolLookupDetail>();

        /// <summary>
        /// Open-orders source for the current symbol. It stays null until the first successful
        /// RegisterSymbol, and the cancel commands do nothing while it is null.
        /// </summary>
        private SymbolData orderSymbolData { get; set; }

        protected IDispatcherService DispatcherService
        {
            get { return this.GetService<IDispatcherService>(); }
        }

        /// <summary>
        /// Cancels the book-gathering task of the previous symbol when the symbol changes again
        /// before that task finishes.
        /// </summary>
        private CancellationTokenSource cancellationToken { get; set; }

        /// <summary>
        /// Static, so every Level II view model reads the same value; the property setter below
        /// re-sorts only this instance's grids.
        /// </summary>
        public static OrderDataLocation orderDataLocation;

        public virtual OrderDataLocation OrderDataLocation
        {
            get { return orderDataLocation; }
            set
            {
                orderDataLocation = value;
                OrderDataLocationPropertyChange();
            }
        }

        /// <summary>
        /// Changed only on the scheduler thread under _bidLock, and cleared under both locks in
        /// UnRegisterL2Data.
        /// </summary>
        public L2Observable<L2Data> L2BidData { get; set; } = new L2Observable<L2Data>();

        public L2Observable<L2Data> L2AskData { get; set; } = new L2Observable<L2Data>();

        /// <summary>
        /// Dispatcher captured at construction; the background task in RegisterSymbol hands its
        /// results back through it.
        /// </summary>
        public System.Windows.Threading.Dispatcher CurrentDispatcher { get; set; }

        /// <summary>
        /// Link color text; empty until ChangeColor runs, and UnSubscribeForLinked does nothing
        /// while it is empty.
        /// </summary>
        private string selectedColor { get; set; }

        /// <summary>
        /// Symbol given to the linked time-and-sales view; it follows OrderInfo.Symbol.
        /// </summary>
        public virtual string TnSSymbol { get; set; }

        /// <summary>
        /// A BehaviorSubject hands its current comparer to each new Sort pipeline at once, and each
        /// later OnNext re-sorts the live grid.
        /// </summary>
        public virtual BehaviorSubject<SortExpressionComparer<L2Data>> ObserveableComparerForAsk { get; set; }

        public virtual BehaviorSubject<SortExpressionComparer<L2Data>> ObserveableComparerForBid { get; set; }

        /// <summary>
        /// Mirrors the parent window's customization flag; UniqueKey and TicketRowSize below are
        /// mirrored the same way in NotifyProperty_PropertyChanged.
        /// </summary>
        public virtual bool IsCustomization { get; set; }

        public virtual Guid UniqueKey { get; set; }

        public virtual int TicketRowSize { get; set; }

        /// <summary>
        /// When true, the open-orders source starts checked and is subscribed along with the book
        /// sources.
        /// </summary>
        public virtual bool CheckOpenOrders { get; set; }

        /// <summary>
        /// Read once from configuration. When true, MKR sources are streamed by default and MBP
        /// entries start unchecked; when false, MBP sources are streamed and checked instead.
        /// </summary>
        private bool isMKRAllowed = Convert.ToBoolean((AppConfigurationUIService.Instance)["IsMKRAllowed"]);

        /// <summary>
        /// Default views of the two book collections, which the grids bind to.
        /// </summary>
        public virtual ICollectionView L2BidDataBindable { get; set; }

        public virtual ICollectionView L2AskDataBindable { get; set; }

        /// <summary>
        /// Latest MER payload; its Name value appears in brackets in the window title.
        /// </summary>
        private ExpandoObject merData;

        private IDisposable merDataSubscription;

        private IDisposable linkedWindowSubscription;

        /// <summary>
        /// Allows only one symbol lookup at a time; SearchSymbol coalesces the hints typed in
        /// between.
        /// </summary>
        private bool _isSearchInprogress;

        public virtual Order ChildOrderInfo { get; set; }

        /// <summary>
        /// Carries the new bump panel width, either 0 or the bump button width, so the view can
        /// resize.
        /// </summary>
        public delegate void BumpButtonTriggered(double width);

        public event BumpButtonTriggered OnLeftBumpButtonTriggered;

        public event BumpButtonTriggered OnRightBumpButtonTriggered;

        /// <summary>
        /// Wires the quote row, settings and book collections, then publishes the initial sort
        /// comparers. The subjects are created before the last call so that it can publish them.
        /// </summary>
        public LevelIIViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Level-II window.", nameof(LevelIIViewModel),nameof(LevelIIViewModel));

            MessageBoxService = new CustomMessageBoxService();

            this.WidthLeft = "0";
            this.WidthRight = "0";
            this.TnsWindowWidthRight = "0";
            this.HBParamLeft = L2HBAlignment.Left;
            this.HBParamRight = L2HBAlignment.Right;

            IStreamableDataProvider l1Provider = Helper.GetL1Provider();

            // The level-one provider's connection state is pushed onto the dispatcher before it is
            // stored, so bindings see it on the UI thread.
            connectionStateSubscription = ((IStreamableDataProvider<ExpandoObject>)l1Provider).ConnectionState.ObserveOnDispatcher().Subscribe(x => this.ConnectionState = (int)x);

            OrderInfo = new BindableOEMessage();

            RequestClearFields = new Subject<bool>();

            // Collection synchronization lets the view read each book collection while the
            // scheduler thread changes it, provided both sides take the same lock object.
            L2BidDataBindable = CollectionViewSource.GetDefaultView(L2BidData);
            BindingOperations.EnableCollectionSynchronization(L2BidData, _bidLock);

            L2AskDataBindable = CollectionViewSource.GetDefaultView(L2AskData);
            BindingOperations.EnableCollectionSynchronization(L2AskData, _askLock);

            QuoteInfo = new L1Quote();
            QuotesData = new ObservableCollection<L1Quote>();
            QuotesData.Add(QuoteInfo);
            // Edits to the quote row, most importantly to Symbol, drive all subscriptions through
            // L1Quote_PropertyChanged.
            QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;

            L2Settings = Managers.Settings.Instance.L2Settings;
            L2Settings.GetPredefinedFormats(predefinedFormats);
            // These settings handlers live on shared singletons and are removed again in Closing.
            L2Settings._TierColor.PropertyChanged += _TierColor_PropertyChanged;
            FontSettings = L2Settings.WindowFontSettings;
            IsConfirmationMessageboxAllowed = L2Settings.IsConfirmationMessageboxAllowed;
            CheckOpenOrders = L2Settings.CheckOpenOrders;
            // At this point the comparer subjects are still null, so the setter's re-sort
            // publishes nothing; the call at the end of the constructor does that.
            OrderDataLocation = L2Settings.OrderDataLocation;
            L2Settings.PropertyChanged += l2Settings_PropertyChangedCallback;

            OrderInfo.PropertyChanged += OnOrderInfoPropertyChanged;

            // Makes sure link subscriptions and the quote handler are released if the application
            // shuts down without Closing.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;

            this.Name = "LevelIIViewModel";

            this.MruList = new ObservableCollection<SymbolLookupDetail>();

            _logger.Info("{Class} : {Method}, Loaded Level-II window.", nameof(LevelIIViewModel), nameof(LevelIIViewModel));

            CurrentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // Both subjects start with an empty comparer and are replaced at once by
            // ShowOpenOrderOnTopOrOnBottomOrOnPriceLevel.
            ObserveableComparerForAsk = new BehaviorSubject<SortExpressionComparer<L2Data>>(new SortExpressionComparer<L2Data>());
            ObserveableComparerForBid = new BehaviorSubject<SortExpressionComparer<L2Data>>(new SortExpressionComparer<L2Data>());
            ShowOpenOrderOnTopOrOnBottomOrOnPriceLevel();
        }

        /// <summary>
        /// The open-orders source carries an account, so a new account needs a new subscription. If
        /// its menu entry, found by caption, is checked, the source is removed with the old
        /// account, updated and added back through UpdateBookExchange; otherwise only the account
        /// is stored for later use.
        /// </summary>
        protected void OnOrderInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Account")
            {
                lock (_lock)
                {
                    if (orderSymbolData != null && L2ContextMenuOptions != null && L2ContextMenuOptions.Any())
                    {
                        bool isChecked = false;
                        var chkItem = L2ContextMenuOptions.Where(x => x != null).FirstOrDefault(x => x.Caption == this.orderSymbolData.Description);
                        if (chkItem != null)
                        {
                            isChecked = chkItem.IsChecked;
                        }

                        if (isChecked)
                        {
                            CommandInfo commandInfo = new CommandInfo { Command = orderSymbolData.QueryKey, Args = new object[] { false, orderSymbolData } };
                            UpdateBookExchange(commandInfo);
                            orderSymbolData.Account = this.OrderInfo?.Account;
                            commandInfo = new CommandInfo { Command = orderSymbolData.QueryKey, Args = new object[] { true, orderSymbolData } };
                            UpdateBookExchange(commandInfo);
                        }
                        else
                        {
                            orderSymbolData.Account = this.OrderInfo?.Account;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coalesces lookups: while one runs, later hints only update _lastSymbolHint. Example:
        /// typing "A", "AB", "ABC" quickly starts a lookup for "A"; when it ends, the second
        /// continuation sees "ABC" differs from "A" and searches "ABC". Blank hints are ignored,
        /// and a failed lookup leaves MruList unchanged while still clearing the flag.
        /// </summary>
        public void SearchSymbol(string symbolHint)
        {
            if (symbolHint == null || symbolHint.Trim() == "")
            {
                return;
            }

            _lastSymbolHint = symbolHint.Trim();

            if (!_isSearchInprogress)
            {
                _isSearchInprogress = true;
                _symbolSearching = _lastSymbolHint;
                _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching)
                    .ContinueWith(tsk =>
                    {
                        if (tsk.IsCompletedSuccessfully)
                            MruList = tsk.Result;
                        _isSearchInprogress = false;
                    }).ContinueWith(tsk =>
                    {
                        if (_lastSymbolHint != _symbolSearching)
                        {
                            SearchSymbol(_lastSymbolHint);
                        }
                    });
            }
        }

        public void SearchSymbolChosen(string symbol)
        {
            // Setting Symbol raises the quote row's change event, which does the actual
            // resubscription.
            QuoteInfo.Symbol = symbol;
        }

        public void ShowRecentSubscribedSymbols()
        {
            // Hands the view the same list instance that L1Quote_PropertyChanged keeps updating.
            MruList = _recentSubscribedSymbolsList;
        }

        public void PreviewKeyDown(object sender)
        {
        }

        public void OrderDataLocationPropertyChange()
        {
            ShowOpenOrderOnTopOrOnBottomOrOnPriceLevel();
        }

        /// <summary>
        /// To sort on price level or on bottom or on top 
        /// </summary>
        public void ShowOpenOrderOnTopOrOnBottomOrOnPriceLevel()
        {
            var exprAsk = new SortExpressionComparer<L2Data>();
            var exprBid = new SortExpressionComparer<L2Data>();

            switch (OrderDataLocation)
            {
                case OrderDataLocation.Top:
                    exprAsk = SortExpressionComparer<L2Data>.Descending(x => x.OrderData != null)
                .ThenByAscending(p => p.Price).ThenByAscending(p => p.Size);

                    exprBid = SortExpressionComparer<L2Data>.Descending(x => x.OrderData != null)
                .ThenByDescending(p => p.Price).ThenByDescending(p => p.Size);
                    break;

                case OrderDataLocation.Bottom:
                    exprAsk = SortExpressionComparer<L2Data>.Ascending(x => x.OrderData != null)
               .ThenByAscending(p => p.Price).ThenByAscending(p => p.Size);

                    exprBid = SortExpressionComparer<L2Data>.Ascending(x => x.OrderData != null)
                   .ThenByDescending(p => p.Price).ThenByDescending(p => p.Size);
                    break;

                case OrderDataLocation.PriceLevel:
                    exprAsk = SortExpressionComparer<L2Data>.Ascending(p => p.Price).ThenByAscending(p => p.Size);

                    exprBid = SortExpressionComparer<L2Data>.Descending(p => p.Price).ThenByDescending(p => p.Size);
                    break;
            }

            // OnNext makes running Sort pipelines re-sort at once; the checks cover the
            // constructor call made before the subjects exist.
            if (ObserveableComparerForAsk != null)
            {
                ObserveableComparerForAsk.OnNext(exprAsk);
            }
            if (ObserveableComparerForBid != null)
            {
                ObserveableComparerForBid.OnNext(exprBid);
            }
        }

        private void ClearQuotesData()
        {
            // The handler is moved to the new L1Quote so the discarded one can no longer trigger
            // subscriptions.
            QuoteInfo.PropertyChanged -= L1Quote_PropertyChanged;
            QuotesData.Clear();
            QuoteInfo = new L1Quote();
            QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;
            QuotesData.Add(QuoteInfo);
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            UnSubscribeForLinked();
            QuoteInfo.PropertyChanged -= L1Quote_PropertyChanged;
        }

        private void l2Settings_PropertyChangedCallback(object sender, PropertyChangedEventArgs e)
        {
            // Any settings change refreshes all three values; assigning OrderDataLocation also
            // re-publishes both comparers.
            this.IsConfirmationMessageboxAllowed = L2Settings.IsConfirmationMessageboxAllowed;
            this.OrderDataLocation = L2Settings.OrderDataLocation;
            this.FontSettings = L2Settings.WindowFontSettings;
        }

        public InputBindingCollection DefaultInputBindings { get; set; }

        #region Public Methods

        /// <summary>
        /// Will load view according to saved state i.e. Bump buttons and TNS window
        /// </summary>
        public void Onload()
        {
            // Ensures a restored window with the time-and-sales panel open is at least the base
            // width plus that panel's width.
            if (ShowLinkedTnsView == Visibility.Visible && ((LevelIIWindowViewModel)ParentViewModel).Width < (Constants.LevelIIWindow.Width + Constants.LevelIIWindow.TnsWindowWidth))
            {
                ((LevelIIWindowViewModel)ParentViewModel).Width = (Constants.LevelIIWindow.Width + Constants.LevelIIWindow.TnsWindowWidth);
            }
        }

        /// <summary>
        /// Will perform cancel all order operation by OrderId, Type of Order.
        /// </summary>
        /// <param name="commandType">Command Type</param>
        public void CancelAllOpenOrders(string commandType)
        {
            _logger.Info("{Class} : {Method}, Cancel Orders of type {command}.", nameof(LevelIIViewModel), nameof(CancelAllOpenOrders), commandType);
            this.CommandType = commandType;

            if (orderSymbolData == null || !Managers.PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsModifyCancelAllowed"))
            {
                return;
            }

            QueryRequest _parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OpenOrders, false);
            // Null-conditional reads give a null list when the provider has no cache yet;
            // GetCancelOrderList then returns null or an empty list, and the Any check below
            // stops.
            var _items = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(_parameter.Provider).GetData<IObservableCache<Order, string>>(_parameter.QueryObject)?.Items?.ToList();

            Orderlist = new List<Order>();

            //Will check the command type and will filter the orders accordingly
            Orderlist = GetCancelOrderList(commandType, _items);

            //Unsubscribe Open order query as it is no more required after filteration.
            Unsubscribe(_parameter);

            if (Orderlist != null && Orderlist.Any())
            {
                // Account codes are mapped to their display names through the static account
                // table; the names populate the popup and the warning count.
                var accounts = Orderlist?.Select(x =>
                (((ReadOnlyKeyedCollection<string, ExpandoObject>)StaticData.Instance.CmbAccounts)[x.Account]).GetValueOrDefault("Name", "")).Distinct();
                ObservableCollection<AccountConfirmation> Confirmations = new ObservableCollection<AccountConfirmation>();
                string WarningText = string.Empty;
                if (accounts != null && accounts.Any())
                {
                    foreach (var i in accounts)
                    {
                        Confirmations.Add(new AccountConfirmation() { Account = i, IsSelected = true });
                    }
                    WarningText = CreateWarningText(orderSymbolData.Symbol, commandType, accounts.Count());
                }

                // Opens the popup unless the command is CancelLastOrder with confirmations turned
                // off.
                if (this.CommandType != "CancelLastOrder" || (this.CommandType == "CancelLastOrder" && this.IsConfirmationMessageboxAllowed))
                {
                    OpenConfirmationPopupWindow(WarningText, Confirmations);
                }
                else if (this.CommandType == "CancelLastOrder" && !this.IsConfirmationMessageboxAllowed)
                {
                    CancelOpenOrders(Orderlist);
                }
            }
        }

        /// <summary>
        /// To open the popup window to cancel all order
        /// </summary>
        public void OpenConfirmationPopupWindow(string warningText, ObservableCollection<AccountConfirmation> confirmations)
        {
            // The popup lets the user untick accounts only when IsSelectionAllowed returns true;
            // its result comes back through CancelOrderConfiramtionResult.
            var vm = ViewModelSource.Create(() => new ConfirmationPopupWindowViewModel
            {
                WarningText = warningText,
                IsSelectionAllowed = IsSelectionAllowed(this.CommandType),
                Confirmations = confirmations,
            });
            vm.DialogFinished += CancelOrderConfiramtionResult;
            Window window = null;
            // The current window, when one is known, is passed to the window manager with the
            // popup.
            if (this.WindowService is CurrentWindowService currentWindowService && currentWindowService.ActualWindow != null)
            {
                window = currentWindowService.ActualWindow;
            }
            WindowManager.Instance.ShowWindow("ConfirmationPopupWindow", vm, true, true, false, "", false, window);
        }

        /// <summary>
        /// Keeps only the stored orders whose account name matches a ticked confirmation. Example:
        /// orders in accounts A and B, with B unticked, leaves only A's orders. A cancelled dialog
        /// or an empty confirmation list cancels nothing.
        /// </summary>
        public void CancelOrderConfiramtionResult(object sender, GetDataFromDialogueEventArgs e)
        {
            if (e.DialogResult && e.Confirmations != null && e.Confirmations.Any())
            {
                var list = this.Orderlist?.Where(x =>
                e.Confirmations.Any(y => (((ReadOnlyKeyedCollection<string, ExpandoObject>)StaticData.Instance.CmbAccounts)[x.Account]).GetValueOrDefault("Name", "") == y.Account && y.IsSelected))?.ToList();
                CancelOpenOrders(list);
            }
        }

        /// <summary>
        /// Sends the list to OrderManager under the stored CommandType; the account names are only
        /// logged.
        /// </summary>
        public void CancelOpenOrders(List<Order> list)
        {
            if (list == null || !list.Any())
            {
                return;
            }

            var accounts = list?.Select(x =>
                (((ReadOnlyKeyedCollection<string, ExpandoObject>)StaticData.Instance.CmbAccounts)[x.Account]).GetValueOrDefault("Name", "")).Distinct();
            if (accounts != null && accounts.Any())
            {
                _logger.Info("{Class} : {Method}, Cancel Orders of type {command} for Symbol {symbol} and account: {account}.",
                nameof(LevelIIViewModel), nameof(CancelOpenOrders), CommandType, orderSymbolData?.Symbol, string.Join(", ", accounts));
            }

            CommandInfo Info = new CommandInfo { Command = this.CommandType, Args = new object[] { list, this.MessageBoxService, false, "" } };
            OrderManager.Instance.PerformAction(Info);
        }

        /// <summary>
        /// To Filter the order list according the command type
        /// </summary>
        /// <param name="commandType">command type</param>
        /// <param name="_items">list of orders</param>
        private List<Order> GetCancelOrderList(string commandType, List<Order> _items)
        {
            List<Order> Orderlist = new List<Order>();

            switch (commandType)
            {
                case "CancelOrder":
                    Orderlist = GetCancelOrderList(_items, x => PredicatesHelper.OpenOrderPredicate(x));
                    break;

                case "CancelBuyOrder":
                    Orderlist = GetCancelOrderList(_items, x => (PredicatesHelper.OpenOrderPredicate(x)) && (PredicatesHelper.BuyOrderPredicate(x)));
                    break;

                case "CancelSellOrder":
                    Orderlist = GetCancelOrderList(_items, x => (PredicatesHelper.OpenOrderPredicate(x)) && (PredicatesHelper.SellOrderPredicate(x)));
                    break;

                case "CancelShortOrder":
                    Orderlist = GetCancelOrderList(_items, x => (PredicatesHelper.OpenOrderPredicate(x)) && (PredicatesHelper.ShortOrderPredicate(x)));
                    break;

                case "CancelLastOrder":
                    var LastOrder = GetCancelOrderList(_items, x => (PredicatesHelper.OpenOrderPredicate(x)), true)?.MaxBy(x => x.Time);
                    if (LastOrder != null)
                    {
                        Orderlist.Add(LastOrder);
                    }
                    break;

                default:
                    break;
            }
            return Orderlist;
        }

        /// <summary>
        /// Always limits orders to the current symbol source's symbol; it also limits them to
        /// OrderInfo.Account when an account is set and IsLastOrder is false. Returns null for null
        /// or empty input.
        /// </summary>
        private List<Order> GetCancelOrderList(List<Order> _items, Func<Order, bool> filterPredicate, bool IsLastOrder = false)
        {
            if (_items == null || !_items.Any())
            {
                return null;
            }

            if (string.IsNullOrEmpty(this.OrderInfo?.Account) || IsLastOrder)
            {
                return _items?.Where(x => x.Symbol == orderSymbolData.Symbol && filterPredicate(x))?.ToList();
            }
            else
            {
                return _items?.Where(x => x.Symbol == orderSymbolData.Symbol && x.Account == this.OrderInfo.Account && filterPredicate(x))?.ToList();
            }
        }

        /// <summary>
        /// Builds the popup text. Example: CancelBuyOrder for XYZ with two accounts gives "Do you
        /// want to cancel all  Buy Orders of Symbol XYZ?" followed by the plural accounts warning
        /// line. A count of zero adds no warning line.
        /// </summary>
        private string CreateWarningText(string Symbol, string commandType, int Count)
        {
            string show = commandType == "CancelLastOrder" ? "Order of Symbol " + Symbol + "?" : "Orders of Symbol " + Symbol + "?";
            string Action = commandType == "CancelLastOrder" ? "Do you want to cancel " : "Do you want to cancel all ";
            switch (commandType)
            {
                case "CancelOrder":
                    show = Action + " Open " + show;
                    break;

                case "CancelBuyOrder":
                    show = Action + " Buy " + show;
                    break;

                case "CancelSellOrder":
                    show = Action + " Sell " + show;
                    break;

                case "CancelShortOrder":
                    show = Action + " Short " + show;
                    break;

                case "CancelLastOrder":
                    show = Action + " Last " + show;
                    break;
            }
            if (Count > 1)
            {
                show += "\nWarning! You are cancelling orders of following accounts:";
            }
            else
            {
                if (Count == 1 && commandType == "CancelLastOrder")
                {
                    show += "\nWarning! You are cancelling order of following account:";
                }
                else if (Count == 1)
                {
                    show += "\nWarning! You are cancelling orders of following account:";
                }
            }
            return show;
        }

        /// <summary>
        /// Account choice is offered only when no account is selected in the order entry and the
        /// command is not CancelLastOrder.
        /// </summary>
        private bool IsSelectionAllowed(string commandType)
        {
            if (commandType == "CancelLastOrder")
            {
                return false;
            }
            return string.IsNullOrEmpty(this.OrderInfo?.Account);
        }

        private void Unsubscribe(QueryRequest _parameter)
        {
            // The unsubscribe request is built from the same query type and key as the snapshot
            // query, so it releases exactly that subscription.
            QueryRequest _unsubscribeParameter = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)_parameter.QueryType, _parameter.QueryObject.QueryKey);
            IStreamableDataProvider<QueryDetail> provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(_unsubscribeParameter.Provider);
            if (provider != null)
            {
                provider.UnSubscribe(_unsubscribeParameter.QueryObject);
            }
        }

        #endregion Public Methods

        #region COLOR SETTINGS

        /// <summary>
        /// Rebuilds the formats on the dispatcher that owns predefinedFormats, at Render priority
        /// with a ten-second timeout. Failures inside and outside the call are logged rather than
        /// thrown.
        /// </summary>
        private void _TierColor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CancellationTokenSource source = new CancellationTokenSource();
            try
            {
                ((System.Windows.Threading.DispatcherObject)this.predefinedFormats).Dispatcher.Invoke(new Action(() =>
                  {
                      try
                      {
                          this.predefinedFormats.Clear();
                          this.L2Settings.GetPredefinedFormats(predefinedFormats);
                      }
                      catch (Exception ex)
                      {
                          _logger.Error(ex, ex.Message);
                      }
                  }), System.Windows.Threading.DispatcherPriority.Render, source.Token, TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        #endregion COLOR SETTINGS

        #region Bump Button

        #region Left Bump Button

        /// <summary>
        /// POCO view models call On&lt;Property&gt;Changed after the property changes, so this runs
        /// on every WidthLeft assignment, including restores from SetState. Only the text "0"
        /// counts as collapsed.
        /// </summary>
        public virtual void OnWidthLeftChanged()
        {
            if (WidthLeft == "0")
            {
                this.ExpandToLeft = false;
                this.ShowAtLeft = Visibility.Hidden;
                this.CollaspeLeft = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/left_arrow.png"));
            }
            else
            {
                this.ExpandToLeft = true;
                this.ShowAtLeft = Visibility.Visible;
                this.CollaspeLeft = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/right_arrow.png"));
            }
        }

        /// <summary>
        /// Toggles the left panel. The width string feeds OnWidthLeftChanged, and the event tells
        /// the view the numeric width: 0 when closing, the bump button width when opening.
        /// </summary>
        public void ShowHotButtonToLeft()
        {
            _logger.Info("{Class} : {Method}, Clicked Show hotbutton to the left.", nameof(LevelIIViewModel),nameof(ShowHotButtonToLeft));

            if (ExpandToLeft && this.ShowAtLeft == Visibility.Visible)
            {
                WidthLeft = "0";
                OnLeftBumpButtonTriggered?.Invoke(0);
            }
            else
            {
                WidthLeft = Constants.LevelIIWindow.BumpButtonWidth.ToString();
                OnLeftBumpButtonTriggered?.Invoke(Constants.LevelIIWindow.BumpButtonWidth);
            }
        }

        #endregion Left Bump Button

        #region Right Bump Button
        
        /// <summary>
        /// Mirror of OnWidthLeftChanged for the right panel, with the arrow images swapped the
        /// other way.
        /// </summary>
        public virtual void OnWidthRightChanged()
        {
            if (WidthRight == "0")
            {
                this.ExpandToRight = false;
                this.ShowAtRight = Visibility.Hidden;
                this.CollaspeRight = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/right_arrow.png"));
            }
            else
            {
                this.ExpandToRight = true;
                this.ShowAtRight = Visibility.Visible;
                this.CollaspeRight = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/left_arrow.png"));
            }
        }

        public bool BumpButtonAllowed()
        {
            // The bump panels are offered when either order creation or modify/cancel is
            // permitted.
            return Managers.PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsOrderCreationAllowed") || Managers.PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsModifyCancelAllowed");
        }

        /// <summary>
        /// Used when restoring widths: a saved "105" without bump permission is turned into "0",
        /// and the parent is shrunk by the bump button width. Any other value passes through
        /// unchanged.
        /// </summary>
        public string SetBumpButton(string SideWidth)
        {
            if (SideWidth == "105" && !this.BumpButtonAllowed())
            {
                ((LevelIIWindowViewModel)this.ParentViewModel).Width = ((LevelIIWindowViewModel)this.ParentViewModel).Width - Constants.LevelIIWindow.BumpButtonWidth;
                return "0";
            }
            return SideWidth;
        }

        /// <summary>
        /// Mirror of ShowHotButtonToLeft for the right panel.
        /// </summary>
        public void ShowHotButtonToRight()
        {
            _logger.Info("{Class} : {Method}, Clicked Show hotbutton to the Right.", nameof(LevelIIViewModel), nameof(ShowHotButtonToRight));

            if (ExpandToRight && ShowAtRight == Visibility.Visible)
            {
                WidthRight = "0";
                OnRightBumpButtonTriggered(0);
            }
            else
            {
                WidthRight = Constants.LevelIIWindow.BumpButtonWidth.ToString();
                OnRightBumpButtonTriggered(Constants.LevelIIWindow.BumpButtonWidth);
            }
        }

        #endregion Right Bump Button

        #region TNS Window
        /// <summary>
        /// Opening the panel copies the entry symbol to the time-and-sales view and widens the
        /// parent by the panel width; closing narrows it by the same amount, so repeated toggles
        /// leave the width where it started.
        /// </summary>
        public void ShowTnsWindowToRight()
        {
            _logger.Info("{Class} : {Method}, {ShowLinkedTnsView} TnsWindow to the Right.", nameof(LevelIIViewModel),nameof(ShowTnsWindowToRight), ShowLinkedTnsView);

            if (this.ShowLinkedTnsView == Visibility.Visible)
            {
                ((LevelIIWindowViewModel)this.ParentViewModel).Width = ((LevelIIWindowViewModel)this.ParentViewModel).Width - Constants.LevelIIWindow.TnsWindowWidth;
                ShowLinkedTnsView = Visibility.Collapsed;
            }
            else if (this.ShowLinkedTnsView == Visibility.Collapsed)
            {
                TnSSymbol = OrderInfo.Symbol;
                ((LevelIIWindowViewModel)this.ParentViewModel).Width = ((LevelIIWindowViewModel)this.ParentViewModel).Width + Constants.LevelIIWindow.TnsWindowWidth;
                ShowLinkedTnsView = Visibility.Visible;
            }
        }
        #endregion

        #endregion Bump Button

        #region WINDOW TITLE

        /// <summary>
        /// Appends the title to the parent's BaseTitle and writes the result to both the parent's
        /// WindowTitle and this BaseTitle. Example: base "Level II" and title "[Tier: X]" give
        /// "Level II [Tier: X]". The parent's BaseTitle is not changed, so repeated calls do not
        /// pile up; an empty title restores the base alone.
        /// </summary>
        private void SetWindowTitle(string title)
        {
            if (ParentViewModel != null)
            {
                if (ParentViewModel is ISupportWindowTitle linkedWindow)
                {
                    if (string.IsNullOrEmpty(title))
                    {
                        linkedWindow.WindowTitle = this.BaseTitle = linkedWindow.BaseTitle ?? "";
                    }
                    else
                    {
                        linkedWindow.WindowTitle = this.BaseTitle = linkedWindow.BaseTitle + " " + title;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the optional parts in this order: order ID, MER name, trading status with its
        /// reason (or "Reason Unknown" when the reason is blank), then OTC tier. Example: status
        /// "Halted" with no reason and tier "X" gives " [Halted: Reason Unknown] [Tier: X]".
        /// </summary>
        private void CreateWindowTitle()
        {
            StringBuilder windowTitle = new StringBuilder();
            windowTitle.Append($"{(OpenTicketCommandDetails?.OrderID.HasValue == true ? $"[Order ID: {OpenTicketCommandDetails?.OrderID}] " : "")}");
            windowTitle.Append($"{(merData?.GetValueOrDefault<string>("Name", null) == null ? "" : "[" + merData?.GetValueOrDefault<string>("Name", null) + "]")}");
            windowTitle.Append($"{(string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) ? "" : (string.IsNullOrEmpty(QuoteInfo.TradingStatusReasonDetail) ? " ["+ QuoteInfo.TradingStatusDetail + ": Reason Unknown]" : $" [{QuoteInfo.TradingStatusDetail}: {QuoteInfo.TradingStatusReasonDetail}]"))}");
            windowTitle.Append(string.IsNullOrEmpty(QuoteInfo.OTCMarketTier) ? "" : " [Tier: " + QuoteInfo.OTCMarketTier + "]");
            SetWindowTitle(windowTitle.ToString());
        }

        #endregion

        private void L1Quote_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name means all properties changed, so the title is rebuilt for it
            // as well.
            if (e.PropertyName == "TradingStatusDetail" || e.PropertyName == "TradingStatusReasonDetail" || e.PropertyName == "" || e.PropertyName == "OTCMarketTier")
            {
                this.CreateWindowTitle();
            }

            // A symbol change resets the modify state and the title, drops the old symbol's
            // subscriptions if it had an OMS symbol, registers the new one, records it as recent,
            // publishes it to linked windows, and clears the parent's open-ticket details when
            // they name a different symbol.
            if (e.PropertyName == "Symbol")
            {
                this.IsModify = false;
                this.ChildOrderInfo = null;
                this.ForceSide = false;
                this.SetWindowTitle(null);

                if (!string.IsNullOrEmpty(QuotesData.First().Quote?.OMSSymbol))
                {
                    // Unregistering before RegisterSymbol matters: it cancels the previous book
                    // task and clears SubscribedData, the menu and the known sources, which the
                    // new registration then refills.
                    this.UnregisterSymbol(QuotesData.First().Quote?.OMSSymbol);
                    this.QuotesData.First().Quote = new L1QuoteData();
                    this.RequestClearFields.OnNext(true);
                }

                string symbol = QuotesData.First().Symbol;

                OrderInfo.Symbol = symbol ?? string.Empty;
                LinkedOrderInfo.Clear();

                if (!String.IsNullOrEmpty(symbol))
                {
                    this.QuotesData.First().Quote = RegisterSymbol(symbol);
                    if (!string.IsNullOrEmpty(symbol) && _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == symbol) == null)
                    {
                        _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail { SymbolTitle = symbol });
                    }
                }

                // Publishes only when a real link color is chosen; linked windows that already
                // show this symbol ignore it in SubscribeForLinked, which stops echoes.
                if (!String.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
                {
                    dynamic data = new ExpandoObject();
                    data.Symbol = symbol;
                    LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, data);
                }

                TnSSymbol = OrderInfo.Symbol;

                LevelIIWindowViewModel vm = this.ParentViewModel as LevelIIWindowViewModel;
                if (vm != null)
                {
                    if (symbol != vm.OpenTicketCommandDetails?.Symbol)
                    {
                        vm.OpenTicketCommandDetails = null;
                        this.CreateWindowTitle();
                    }
                }
            }
        }

        /// <summary>
        /// Command is a source QueryKey and Args[0] tells whether to add or remove it. Because
        /// FetchL2Data subscribes to the whole set at once, all streams are torn down and rebuilt
        /// around the change. With no symbol, only the set is edited.
        /// </summary>
        public void UpdateBookExchange(CommandInfo commandInfo)
        {
            if (!string.IsNullOrEmpty(QuoteInfo.Symbol))
            {
                UnRegisterL2Data(this.SubscribedData);
            }

            if ((bool)commandInfo.Args[0])
            {
                this.SubscribedData.Add(l2SymbolDatas[commandInfo.Command]);
            }
            else
            {
                this.SubscribedData.Remove(l2SymbolDatas[commandInfo.Command]);
            }

            if (!string.IsNullOrEmpty(QuoteInfo.Symbol))
            {
                FetchL2Data(this.SubscribedData);
            }
        }

        /// <summary>
        /// Returns the destination's display name for a maker code, or an empty string when the
        /// code is blank or unknown.
        /// </summary>
        private string ConvertDestinationDiscription(string destination)
        {
            if (!string.IsNullOrEmpty(destination) && StaticData.Instance.CmbDestinations.Contains(destination))
            {
                return StaticData.Instance.CmbDestinations[destination].GetValueOrDefault<string>("Name", null);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one pipeline per side from the same provider cache. Each connects, moves to the
        /// scheduler thread, keeps its side's rows, sorts them by the live comparer, ranks them,
        /// and replays the sorted changes into its collection under its lock. Errors while building
        /// are logged.
        /// </summary>
        private void FetchL2Data(HashSet<SymbolData> symbolDatas)
        {
            try
            {
                L2DataBidSubscription = Helper.GetL2DataFromProvider<IObservableCache<L2Data, string>>(symbolDatas)
                .Connect()
                .ObserveOn(this.scheduler)
                .Filter(x => x.BidOrAsk == 'B', suppressEmptyChangeSets: true)
                .Select(x =>
                {
                    // Each change carries a clone of the provider's item, and that clone is what
                    // gets ranked and inserted into the grid.
                    return new ChangeSet<L2Data, string>(x.Select(y => new Change<L2Data, string>(y.Reason, y.Key, (L2Data)y.Current.Clone(), y.Previous, y.CurrentIndex, y.PreviousIndex)));
                })
                .Sort(this.ObserveableComparerForBid, SortOptimisations.ComparesImmutableValuesOnly)
                .Do(obj =>
                {
                    this.SetRankingAndMaker(obj);

                    if (obj == null)
                    {
                        return;
                    }
                    lock (_bidLock)
                    {
                    foreach (var update in obj)
                    {
                        switch (update.Reason)
                        {
                            case ChangeReason.Add:
                                if (update.CurrentIndex >= 0)
                                {
                                    this.L2BidData.Insert(update.CurrentIndex, update.Current);
                                }
                                else
                                {
                                    this.L2BidData.Add(update.Current);
                                }

                                break;

                            case ChangeReason.Update:
                            case ChangeReason.Moved:
                                // Applies a move by shifting. Example: PreviousIndex 4 and
                                // CurrentIndex 1 copy items 3, 2 and 1 into slots 4, 3 and 2, then
                                // place the updated row at 1. A move downward shifts the other
                                // way.
                                if (update.CurrentIndex == update.PreviousIndex)
                                {
                                    this.L2BidData[update.CurrentIndex] = update.Current;
                                }
                                else if (update.CurrentIndex < update.PreviousIndex)
                                {
                                    for (int index = update.PreviousIndex; index > update.CurrentIndex; index--)
                                    {
                                        this.L2BidData[index] = this.L2BidData[index - 1];
                                    }
                                    this.L2BidData[update.CurrentIndex] = update.Current;
                                }
                                else if (update.CurrentIndex > update.PreviousIndex)
                                {
                                    for (int index = update.PreviousIndex; index < update.CurrentIndex; index++)
                                    {
                                        this.L2BidData[index] = this.L2BidData[index + 1];
                                    }
                                    this.L2BidData[update.CurrentIndex] = update.Current;
                                }
                                break;

                            case ChangeReason.Remove:
                                this.L2BidData.Remove(update.Current);
                                break;

                            default:
                                break;
                        }
                    }
                    // The view is signalled once the whole change set has been applied, still
                    // under the lock.
                    this.L2BidData.TriggerCollectionChange();
                    }
                })
                .Subscribe();

                // Ask pipeline, identical to the bid pipeline apart from the 'A' filter, the ask
                // comparer, L2AskData and _askLock.
                L2DataAskSubscription = Helper.GetL2DataFromProvider<IObservableCache<L2Data, string>>(symbolDatas)
                .Connect()
                .ObserveOn(this.scheduler)
                .Filter(x => x.BidOrAsk == 'A', suppressEmptyChangeSets: true)
                .Select(x =>
                {
                    return new ChangeSet<L2Data, string>(x.Select(y => new Change<L2Data, string>(y.Reason, y.Key, (L2Data)y.Current.Clone(), y.Previous, y.CurrentIndex, y.PreviousIndex)));
                })
                .Sort(this.ObserveableComparerForAsk, SortOptimisations.ComparesImmutableValuesOnly)
                .Do(obj =>
                {
                    this.SetRankingAndMaker(obj);

                    if (obj == null)
                    {
                        return;
                    }
                    lock (_askLock)
                    {
                    foreach (var update in obj)
                    {
                        switch (update.Reason)
                        {
                            case ChangeReason.Add:
                                if (update.CurrentIndex >= 0)
                                {
                                    this.L2AskData.Insert(update.CurrentIndex, update.Current);
                                }
                                else
                                {
                                    this.L2AskData.Add(update.Current);
                                }
                                break;

                            case ChangeReason.Update:
                            case ChangeReason.Moved:
                                if (update.CurrentIndex == update.PreviousIndex)
                                {
                                    this.L2AskData[update.CurrentIndex] = update.Current;
                                }
                                else if (update.CurrentIndex < update.PreviousIndex)
                                {
                                    for (int index = update.PreviousIndex; index > update.CurrentIndex; index--)
                                    {
                                        this.L2AskData[index] = this.L2AskData[index - 1];
                                    }
                                    this.L2AskData[update.CurrentIndex] = update.Current;
                                }
                                else if (update.CurrentIndex > update.PreviousIndex)
                                {
                                    for (int index = update.PreviousIndex; index < update.CurrentIndex; index++)
                                    {
                                        this.L2AskData[index] = this.L2AskData[index + 1];
                                    }
                                    this.L2AskData[update.CurrentIndex] = update.Current;
                                }
                                break;

                            case ChangeReason.Remove:
                                this.L2AskData.Remove(update.Current);
                                break;

                            default:
                                break;
                        }
                    }
                    this.L2AskData.TriggerCollectionChange();
                    }
                })
                .Subscribe();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Ranks every row of the full sorted set on each change set. Book rows get 0. Own orders
        /// get -1 plus a maker name. Market rows are numbered by distinct price level, cycling 1 to
        /// 7. Example: prices 10.05, 10.05, 10.04 get 1, 1, 2, and the eighth distinct price gets 1
        /// again. lastPx moves only on market rows, so an own order between two equal prices does
        /// not split a level.
        /// </summary>
        private void SetRankingAndMaker(ISortedChangeSet<L2Data, string> obj)
        {
            int rank = -1;
            double lastPx = -1;
            try
            {
                obj.SortedItems.ForEach(x =>
                {
                    var item = x.Value;

                    if (item.IsBook)
                    {
                        item.Rank = 0;
                    }
                    else if (item.OrderData != null)
                    {
                        item.Rank = -1;
                        item.MakerDescription = this.ConvertDestinationDiscription(item.Maker);
                    }
                    else
                    {
                        if (item.Price == lastPx)
                        {
                            item.Rank = (rank % 7) + 1;
                        }
                        else
                        {
                            item.Rank = (++rank % 7) + 1;
                        }

                        lastPx = item.Price;
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// A cleared symbol cell is put back to its previous value, so the quote row is never left
        /// without a symbol by an edit.
        /// </summary>
        public void CellValueChanged(CellValueChangedEventArgs e)
        {
            if (String.IsNullOrEmpty((e.Row as L1Quote).Symbol))
            {
                (e.Row as L1Quote).Symbol = e.OldValue as string;
            }
        }

        /// <summary>
        /// Throttle passes only the last update of a burst, after 500 ms of quiet, and
        /// DistinctUntilChanged drops repeats. A "Default" symbol or the symbol already shown is
        /// ignored; any other symbol is set on the quote row, which triggers a full resubscription.
        /// </summary>
        private void SubscribeForLinked(string color)
        {
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).Throttle(TimeSpan.FromMilliseconds(500)).DistinctUntilChanged().ObserveOnDispatcher().Subscribe(updates =>
            {
                if (updates != null)
                {
                    if (updates.GetValueOrDefault("Symbol", "") != "Default")
                    {
                        string symbol = updates.GetValueOrDefault<string>("Symbol", null);
                        if (symbol == QuotesData.First().Symbol)
                        {
                            return;
                        }
                        QuotesData.First().Symbol = symbol;
                    }
                }
            });
        }

        /// <summary>
        /// To open L2 of same order in read only mode
        /// </summary>
        public void OpenL2ToModifyOrder(CommandInfo commandInfo)
        {
            if (commandInfo.Args[0] is IEnumerable<object> selectedItems)
            {
                if (selectedItems.Count() == 0)
                {
                    return;
                }
                L2Data l2Data = selectedItems.FirstOrDefault() as L2Data;
                Order order = l2Data?.OrderData;
                CommandInfo commandInfo1 = new CommandInfo() { Command = "ModifyL2", Args = new object[] { "Order", order, this.MessageBoxService, this.IsConfirmationMessageboxAllowed } };
                ActionManager.Instance.PerformAction(commandInfo1);
            }            
        }

        /// <summary>
        /// To open Cancel Order Confirmation Message Box.
        /// </summary>
        public void CancelOrder(CommandInfo commandInfo)
        {
            if (commandInfo.Args[0] is IEnumerable<object> selectedItems)
            {
                if (selectedItems.Count() == 0)
                {
                    return;
                }
                List<object> l2Orders = new List<object>();
                foreach (var selectedItem in selectedItems)
                {
                    L2Data l2Data = selectedItem as L2Data;
                    if (l2Data != null && l2Data.L2DataType == "ORDER")
                    {
                        l2Orders.Add(l2Data.OrderData);
                    }
                }
                var SelectedL2Rows = l2Orders;

                CommandInfo commandInfo1 = new CommandInfo() { Command = "CancelOrder", Args = new object[] { SelectedL2Rows, this.MessageBoxService, this.IsConfirmationMessageboxAllowed, commandInfo.Args[1] } };
                OrderManager.Instance.PerformAction(commandInfo1);
            }            
        }

        /// <summary>
        /// Does nothing until a color has been chosen; selectedColor itself is kept, so a later
        /// ChangeColor can compare against it.
        /// </summary>
        private void UnSubscribeForLinked()
        {
            if (String.IsNullOrEmpty(selectedColor))
            {
                return;
            }

            linkedWindowSubscription?.Dispose();
            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(selectedColor);
            _logger.Info("{Class} : {Method}, Un -Link Level-II window with color code {selectedColor}.",nameof(LevelIIViewModel),nameof(UnSubscribeForLinked), selectedColor);
        }

        /// <summary>
        /// Releases everything tied to a symbol: it cancels the book-gathering task, drops the MER
        /// feed and its title data, unsubscribes level-one and level-two data, and clears the menu
        /// and both source sets. Blank symbols are ignored.
        /// </summary>
        private void UnregisterSymbol(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                this.cancellationToken?.Cancel();
                this.cancellationToken?.Dispose();
                this.cancellationToken = new CancellationTokenSource();
                this.merDataSubscription?.Dispose();
                this.merDataSubscription = null;
                this.merData = null;

                Helper.UnSubscribeL1QuoteDataFromProvider(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
                this.UnRegisterL2Data(this.SubscribedData);

                this.L2ContextMenuOptions.Clear();
                this.SubscribedData.Clear();
                this.l2SymbolDatas.Clear();
            }
        }

        /// <summary>
        /// Unsubscribes at the provider, disposes both pipelines, and replaces the scheduler, then
        /// clears both collections while holding the bid lock and then the ask lock. Each pipeline
        /// takes only one of these locks.
        /// </summary>
        private void UnRegisterL2Data(HashSet<SymbolData> symbolDatas)
        {
            Helper.UnSubscribeL2DataFromProvider(symbolDatas);
            Helper.UnSubscribeL2DataFromProvider(symbolDatas);

            if (this.L2DataBidSubscription != null)
            {
                this.L2DataBidSubscription.Dispose();
            }

            if (L2DataAskSubscription != null)
            {
                this.L2DataAskSubscription.Dispose();
            }

            if (this.scheduler != null)
            {
                this.scheduler.Dispose();
                this.scheduler = new EventLoopScheduler();
            }

            lock (_bidLock)
            lock (_askLock)
            {
                this.L2BidData.Clear();
                this.L2AskData.Clear();
                this.L2BidData.TriggerCollectionChange();
                this.L2AskData.TriggerCollectionChange();
            }
        }
        #region Subscribe Level One And Level 2
        [Obsolete]
        private L1QuoteData RegisterSymbol(string symbol)
        {
            _logger.Info("{Class} : {Method}, Register Symbol: {symbol}.", nameof(LevelIIViewModel),nameof(RegisterSymbol), symbol);

            this.merDataSubscription?.Dispose();
            // Only non-null MER payloads are kept; each one rebuilds the window title.
            this.merDataSubscription = Helper.GetMERDataFromProvider<IObservable<ExpandoObject>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted).Subscribe(MERData =>
            {
                if (MERData == null)
                {
                    return;
                }
                this.merData = MERData;
                this.CreateWindowTitle();
            });

#pragma warning disable 612
            L1QuoteData l1QuoteData = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
#pragma warning restore 612
            if (l1QuoteData == null)
            {
                return null;
            }

            orderSymbolData = GetOpenOrderSymbolData(symbol);
            this.l2SymbolDatas.Add(orderSymbolData);

            List<CheckItemInfo> contextMenuItem = new List<CheckItemInfo>();
            // The open-orders entry goes first in the menu and is checked according to
            // CheckOpenOrders.
            contextMenuItem.Add(new CheckItemInfo { DataContext = orderSymbolData, Caption = orderSymbolData.Description, IsChecked = CheckOpenOrders });

            cancellationToken = new CancellationTokenSource();
            var token = cancellationToken.Token;

            Task task = new Task(() =>
            {
                // _SubscribedData collects the sources streamed by default, and symbolData every
                // source found; both are local to the task until the dispatcher step merges them.
                HashSet<SymbolData> _SubscribedData = new HashSet<SymbolData>();

                List<SymbolData> symbolData = new List<SymbolData>();

                // Cancellation is checked before each provider, so a quick symbol change stops the
                // task between steps.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                #region MKR

                // MKR sources, when allowed, are streamed by default but get no menu entry.
                if (isMKRAllowed)
                {
                    Helper.GetSymbolDataFromProvider<IObservableList<SymbolData>>("MKR", symbol, StaticData.Instance.MarketDataAggrementsAccepted, false).Connect()
                    .ForEach(maker =>
                    {
                        if (maker != null && maker.Count > 0)
                        {
                            foreach (Change<SymbolData> change in maker)
                            {
                                switch (change.Reason)
                                {
                                    case ListChangeReason.Add:

                                        if (change.Item.Current != null)
                                        {
                                            _SubscribedData.Add(change.Item.Current);
                                            symbolData.Add(change.Item.Current);
                                        }
                                        break;

                                    case ListChangeReason.AddRange:
                                        foreach (var item in change.Range)
                                        {
                                            if (item != null)
                                            {
                                                _SubscribedData.Add(item);
                                                symbolData.Add(item);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    });
                }

                #endregion MKR

                if (token.IsCancellationRequested)
                {
                    return;
                }
                #region MBP

                // MBP sources always get a menu entry; they are checked and streamed only when MKR
                // is not allowed.
                Helper.GetSymbolDataFromProvider<IObservableList<SymbolData>>("MBP", symbol, StaticData.Instance.MarketDataAggrementsAccepted, false).Connect()
                    .ForEach(mbp =>
                    {
                        foreach (Change<SymbolData> change in mbp)
                        {
                            switch (change.Reason)
                            {
                                case ListChangeReason.Add:
                                    if (change.Item.Current != null)
                                    {
                                        contextMenuItem.Add(new CheckItemInfo { DataContext = change.Item.Current, Caption = change.Item.Current.Description, IsChecked = !isMKRAllowed });
                                        symbolData.Add(change.Item.Current);
                                        if (!isMKRAllowed)
                                        {
                                            _SubscribedData.Add(change.Item.Current);
                                        }
                                    }
                                    break;

                                case ListChangeReason.AddRange:
                                    foreach (var item in change.Range)
                                    {
                                        if (item != null)
                                        {
                                            contextMenuItem.Add(new CheckItemInfo { DataContext = item, Caption = item.Description, IsChecked = !isMKRAllowed });
                                            symbolData.Add(item);
                                            if (!isMKRAllowed)
                                            {
                                                _SubscribedData.Add(item);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    });

                #endregion MBP

                if (token.IsCancellationRequested)
                {
                    return;
                }

                #region MBO
                // MBO sources get an unchecked menu entry and are not streamed by default.
                Helper.GetSymbolDataFromProvider<IObservableList<SymbolData>>("MBO", symbol, StaticData.Instance.MarketDataAggrementsAccepted, false).Connect()
                    .ForEach(mbo =>
                    {
                        foreach (Change<SymbolData> change in mbo)
                        {
                            switch (change.Reason)
                            {
                                case ListChangeReason.Add:
                                    if (change.Item.Current != null)
                                    {
                                        contextMenuItem.Add(new CheckItemInfo { DataContext = change.Item.Current, Caption = change.Item.Current.Description, IsChecked = false });
                                        symbolData.Add(change.Item.Current);
                                    }
                                    break;

                                case ListChangeReason.AddRange:
                                    foreach (var item in change.Range)
                                    {
                                        if (item != null)
                                        {
                                            contextMenuItem.Add(new CheckItemInfo { DataContext = item, Caption = item.Description, IsChecked = false });
                                            symbolData.Add(item);
                                        }
                                    }
                                    break;
                            }
                        }
                    });
                #endregion MBO
                if (token.IsCancellationRequested)
                {
                    return;
                }
                #region LL2
                // LL2 sources are always streamed by default and get no menu entry.
                Helper.GetSymbolDataFromProvider<IObservableList<SymbolData>>("LL2", symbol, StaticData.Instance.MarketDataAggrementsAccepted, false).Connect()
                    .ForEach(maker =>
                    {
                        if (maker != null && maker.Count > 0)
                        {
                            foreach (Change<SymbolData> change in maker)
                            {
                                switch (change.Reason)
                                {
                                    case ListChangeReason.Add:
                                        if (change.Item.Current != null)
                                        {
                                            _SubscribedData.Add(change.Item.Current);
                                            symbolData.Add(change.Item.Current);
                                        }
                                        break;

                                    case ListChangeReason.AddRange:
                                        foreach (var item in change.Range)
                                        {
                                            if (item != null)
                                            {
                                                _SubscribedData.Add(item);
                                                symbolData.Add(item);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    });
                #endregion

                // Merging happens on the UI thread, where the menu and SubscribedData are bound;
                // the token also drops this step if the symbol changed in the meantime. Distinct
                // removes duplicate sources before they are added to the keyed collection.
                CurrentDispatcher.Invoke(() =>
                {
                    this.L2ContextMenuOptions.AddRange(contextMenuItem);

                    if (CheckOpenOrders)
                    {
                        this.SubscribedData.Add(orderSymbolData);
                    }
                    foreach (SymbolData data in _SubscribedData)
                    {
                        this.SubscribedData.Add(data);
                    }
                    this.l2SymbolDatas.AddRange(symbolData.Distinct());
                    FetchL2Data(this.SubscribedData);
                }, System.Windows.Threading.DispatcherPriority.Normal, token);
            }, token);
            task.Start();
            return l1QuoteData;
        }

        /// <summary>
        /// Builds the open-orders pseudo source from a fresh continuous query, capturing the
        /// current account. Its key joins the symbol and the query key, e.g. "XYZ" and "K1" give
        /// "XYZ_K1", so it differs from symbol to symbol.
        /// </summary>
        private SymbolData GetOpenOrderSymbolData(string symbol)
        {
            L2OpenOrderQuery = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OpenOrders, false);
            string queryKey = L2OpenOrderQuery.QueryObject.QueryKey;
            QueryRequest _unsubscribeParameter = QueryGenerator.Instance.GetUnsubscribeQueryRequest(QueryType.OpenOrders, queryKey);
            return new SymbolData()
            {
                Symbol = symbol,
                Account = this.OrderInfo?.Account,
                RequestType = "ODR",
                QueryKey = symbol + "_" + queryKey,
                Description = "Open Orders",
                QueryDTO = L2OpenOrderQuery,
                DataSource = DataSourceType.None,
                CompanyName = null,
                UnsubQueryDTO = _unsubscribeParameter
            };
        }

        #endregion Subscribe Level One

        /// <summary>
        /// POCO calls this when ParentViewModel changes. It follows the parent's property changes,
        /// registers this view model's state with the parent when the parent keeps state, and
        /// applies any open-ticket details the parent already has.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null)
            {
                var parentVm = ParentViewModel as ISupportOpenTicketCommand;
                if (parentVm != null)
                {
                    if (parentVm is INotifyPropertyChanged npc)
                    {
                        npc.PropertyChanged += this.NotifyProperty_PropertyChanged;
                    }

                    if (parentVm is IStateInfoHolder stateInfoHolder)
                    {
                        stateInfoHolder.RegisterState(this);
                    }

                    this.SetOpenTicketCommandField(parentVm.OpenTicketCommandDetails);
                }
            }
        }

        /// <summary>
        /// Re-applies ticket details whenever the parent publishes new ones, and copies the color,
        /// customization, key and row size from a Level II parent.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OpenTicketCommandDetails")
            {
                if (ParentViewModel != null)
                {
                    var parentVm = ParentViewModel as ISupportOpenTicketCommand;
                    if (parentVm != null)
                    {
                        this.SetOpenTicketCommandField(parentVm.OpenTicketCommandDetails);
                    }
                }
            }
            // Set local properties based on the changes in the LinkedWindow properties
            if (ParentViewModel is LevelIIWindowViewModel vm)
            {
                switch (e.PropertyName)
                {
                    case "ColorArgs":
                        this.ChangeColor(vm.ColorArgs);
                        break;

                    case "IsCustomization":
                        this.IsCustomization = vm.IsCustomization;
                        break;

                    case "UniqueKey":
                        this.UniqueKey = vm.UniqueKey;
                        break;

                    case "TicketRowSize":
                        this.TicketRowSize = vm.TicketRowSize;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Setting the symbol first runs the symbol-change reset, which clears IsModify, ForceSide
        /// and LinkedOrderInfo; the ticket's values are applied afterwards so they remain.
        /// ForceSide stays true only when the ticket names a side. A null ticket only clears the
        /// stored details.
        /// </summary>
        private void SetOpenTicketCommandField(OpenTicketCommandDetails openTicketCommandDetails)
        {
            this.OpenTicketCommandDetails = openTicketCommandDetails;
            if (openTicketCommandDetails == null)
            {
                return;
            }

            string symbol = openTicketCommandDetails.Symbol;
            if (!String.IsNullOrEmpty(symbol))
            {
                this.QuotesData.First().Symbol = symbol;
            }

            this.IsModify = openTicketCommandDetails.IsModify ?? this.IsModify;
            this.ForceSide = (openTicketCommandDetails.ForceSide ?? this.ForceSide) && !string.IsNullOrEmpty(openTicketCommandDetails.Side);
            CreateWindowTitle();

            if (openTicketCommandDetails.UnderlyingObject is Order order)
            {
                LinkedOrderInfo.Add(order);
                ChildOrderInfo = order;
            }
        }

        /// <summary>
        /// Copies a shortcut's order data into the entry. Without fractional permission the
        /// quantity is cast to int, e.g. 10.7 becomes 10. Order types and times in force not found
        /// in the static lists become empty.
        /// </summary>
        public void PopulateGlobalShortcutData(HotKeyGesture hotKeyGestures)
        {
            this.QuotesData.First().Symbol = hotKeyGestures.OEData.Symbol;

            OrderInfo.Symbol = hotKeyGestures.OEData.Symbol;
            OrderInfo.CompleteQty = Managers.PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed") ? hotKeyGestures.OEData.CompleteQty : (int)hotKeyGestures.OEData.CompleteQty;
            OrderInfo.Price = hotKeyGestures.OEData.Price;
            OrderInfo.Account = hotKeyGestures.OEData.Account;
            OrderInfo.Destination = hotKeyGestures.OEData.Destination;
            OrderInfo.OrdType = (StaticData.Instance.CmbOrderTypes).Contains(hotKeyGestures.OEData.OrdType) ? hotKeyGestures.OEData.OrdType : string.Empty;
            OrderInfo.StopPx = hotKeyGestures.OEData.StopPx;
            OrderInfo.TimeInForce = (StaticData.Instance.CmbTIF).Contains(hotKeyGestures.OEData.TimeInForce) ? hotKeyGestures.OEData.TimeInForce : string.Empty;
            OrderInfo.Side = hotKeyGestures.OEData.Side;
            // Resetting to empty first makes the final assignment a change even when the same mode
            // repeats.
            this.LoadGoMode = "";
            this.LoadGoMode = (string.IsNullOrEmpty(hotKeyGestures.Mode) || hotKeyGestures.Mode == "Default") ? Managers.Settings.Instance.ShortcutHotKeysSettings.Mode : hotKeyGestures.Mode;
        }

        /// <summary>
        /// A left click with exactly one selected grid row copies that row's price into the entry.
        /// </summary>
        public void OnMouseLeftClick(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.Source is DataViewBase)
            {
                var selectedRows = ((DataViewBase)e.Source).SelectedRows;
                if (selectedRows.Count == 1)
                {
                    var l2data = (L2Data)selectedRows[0];
                    this.UpdatePriceForQuickEntry(Convert.ToDecimal(l2data.Price));
                }
            }
        }

        public void UpdatePriceForQuickEntry(decimal MakerPrice)
        {
            // For order type "1" or "3" the price is set to zero; for other types it takes the
            // clicked price.
            OrderInfo.Price = OrderInfo?.OrdType == "1" || OrderInfo?.OrdType == "3" ? decimal.Zero : MakerPrice;
        }

        /// <summary>
        /// Detaches every handler and subscription set up in the constructor, during symbol
        /// registration and for linking. UnregisterSymbol does nothing if no symbol is set. The
        /// comparer subjects are disposed last, after the pipelines that read them are gone.
        /// </summary>
        public void Closing()
        {
            _logger.Info("{Class} : {Method}, Closing Level-II window.", nameof(LevelIIViewModel),nameof(Closing));

            this.OrderInfo.PropertyChanged -= OnOrderInfoPropertyChanged;
            UnregisterSymbol(QuoteInfo.Symbol);
            L2Settings._TierColor.PropertyChanged -= _TierColor_PropertyChanged;
            this.L2Settings.PropertyChanged -= this.l2Settings_PropertyChangedCallback;
            QuotesData.First().PropertyChanged -= L1Quote_PropertyChanged;
            connectionStateSubscription?.Dispose();
            UnSubscribeForLinked();
            CurrentDispatcher.ShutdownStarted -= CurrentDispatcher_ShutdownStarted;
            _logger.Info("{Class} : {Method}, Level-II window Closed.",nameof(Closing),nameof(Closing));

            ObserveableComparerForBid?.Dispose();
            ObserveableComparerForAsk?.Dispose();
        }

        /// <summary>
        /// Adds the symbol and both bump widths to the base state.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            state.Symbol = QuoteInfo.Symbol;
            state.WidthRight = WidthRight;
            state.WidthLeft = WidthLeft;
            return state;
        }

        /// <summary>
        /// Setting the symbol runs a full registration, and the width assignments pass through
        /// SetBumpButton before POCO calls OnWidthRightChanged and OnWidthLeftChanged.
        /// </summary>
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            QuoteInfo.Symbol = state.GetValueOrDefault("Symbol", "");
            WidthRight = SetBumpButton(state.GetValueOrDefault("WidthRight", "0"));
            WidthLeft = SetBumpButton(state.GetValueOrDefault("WidthLeft", "0"));
        }

        /// <summary>
        /// Choosing the unlink color drops the link. Any other color replaces the link if it
        /// differs from the current one, lets the manager check the current symbol, and subscribes
        /// to updates for that color.
        /// </summary>
        public void ChangeColor(RoutedEventArgs args)
        {
            PopupColorEdit src = (args.Source as PopupColorEdit);
            if (src.Text == "#00FFFFFF")
            {
                UnSubscribeForLinked();
                selectedColor = src.Text;
            }
            else
            {
                if (src.Text != selectedColor)
                {
                    UnSubscribeForLinked();
                }
                selectedColor = src.Text;

                LinkedWindowManager.Instance.CheckLinkSubscribeWindowConditions(selectedColor, QuoteInfo.Symbol);
                SubscribeForLinked(src.Text);

                _logger.Info("{Class} : {Method}, Link Level-II window with color code {source}.",nameof(Closing),nameof(Closing),src.Text);
            }
        }

        /// <summary>
        /// While a control here has focus, the parent stops restricting the price and quantity
        /// arrow keys; losing focus restores both restrictions.
        /// </summary>
        public void ControlGotFocus()
        {
            LevelIIWindowViewModel vm = this.ParentViewModel as LevelIIWindowViewModel;
            if (vm != null)
            {
                vm.IsPriceUpDownArrowKeysRestricted = false;
                vm.IsQuantityLeftRightArrowKeysRestricted = false;
            }
        }
        public void ControlLostFocus()
        {
            LevelIIWindowViewModel vm = this.ParentViewModel as LevelIIWindowViewModel;
            if (vm != null)
            {
                vm.IsPriceUpDownArrowKeysRestricted = true;
                vm.IsQuantityLeftRightArrowKeysRestricted = true;
            }
        }
    }
}
