/*
 * Backs the options market watch window: it turns saved settings into sort and range state,
 * exposes filters as BehaviorSubjects for the option chain pipeline, and keeps option chain rows
 * marked with the side of the complex order legs that reference them. The constructor reads
 * OptMktWatchSettings, follows the L1 provider's connection state on the dispatcher, seeds the
 * filter subjects and hooks the DataSource and DayTabItems change events. Leg changes that arrive
 * through OptionQuotesData_CollectionChanged attach or detach leg PropertyChanged handlers,
 * recompute each affected row's side marker and then refresh the per-tab leg counts. Rows added to
 * DataSource get their side markers cleared and then reapplied from the legs that match them.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DynamicData;
using DynamicData.Binding;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Client.Communication;
using Client.Global.CustomCollections;
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Services;
using Client.UI.Utilities;
using Client.UI.ViewModels.Complex;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using Client.Providers.Interfaces;
using Client.UI.Data.Messages;
using Client.UI.Settings;

namespace Client.UI.ViewModels;

[GenerateViewModel]
public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, IDisposable, ISupportTicketPopulate, ISupportServices
{
    private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

    [GenerateProperty] private EventHandler<NewStrategyMessage> _activateStrategy;
    [GenerateProperty] private EventHandler _deActivateStrategy;
    [GenerateProperty] private bool _isMonthTabVisible;
    [GenerateProperty] private bool _isExpiriesTabVisible;
    [GenerateProperty] private int _expiryGroupIndex;
    [GenerateProperty] private IDisposable _connectionStateSubscription;
    [GenerateProperty] private IDisposable _gridDataSubscription;
    [GenerateProperty] private object _parentViewModel;
    [GenerateProperty] private L1Quote _quoteInfo;
    [GenerateProperty] private ObservableCollection<L1Quote> _quotesData;
    [GenerateProperty] private FlyoutViewModel _flyoutDataContext;
    [GenerateProperty] private List<SymbolLookupDetail> _mruList;
    [GenerateProperty] private object _selectedItem;
    [GenerateProperty] private string _putOrCall;
    [GenerateProperty] private string _side;
    [GenerateProperty] private int _focusedIndex;
    [GenerateProperty] private int _totalExpiryGroupsCount;
    [GenerateProperty] private bool _isStrikePxAsc;
    [GenerateProperty] private bool _showStrikePxMultipleOfHalfOnly;
    [GenerateProperty] private int _connectionState;
    [GenerateProperty] private string _cmbSortCriteria;
    [GenerateProperty] private int? _strikePriceRange;
    [GenerateProperty] private int _selectedTabIndex;
    [GenerateProperty] private int _selectedDayTabIndex;
    [GenerateProperty] private GridSortInfo _sortInfo;
    [GenerateProperty] private OptionsMarketWatchSettings _optMwSettings;
    [GenerateProperty] private EventHandler _onDataSourceCompleteLoaded;
    [GenerateProperty] private BehaviorSubject<SortExpressionComparer<OptionMktData>> _strikePxOrExpirySorting;
    [GenerateProperty] private BehaviorSubject<VirtualRequest> _strikePriceRangeFilter;
    [GenerateProperty] private BehaviorSubject<Func<string, bool>> _monthRangeFilter;
    [GenerateProperty] private BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>> _currentTabFilter;
    [GenerateProperty] private BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>> _currentDayTabFilter;
    [GenerateProperty] private int? _expiryRange;
    [GenerateProperty] private List<string> _avblExpiryMonths;
    [GenerateProperty] private string _selectedMonthYear;
    [GenerateProperty] private bool _isPopupOpen;
    [GenerateProperty] private bool _isWaitIndicatorVisible;
    [GenerateProperty] private bool _showTabAndGrid;
    [GenerateProperty] private bool _showDayTabHeader;
    [GenerateProperty] private DataRequestStatus _dataAvailabilityStatus;
    [GenerateProperty] private string _statusContent;
    [GenerateProperty] private bool _dataGridTabsInitialized;
    [GenerateProperty] private bool _isShowTicketTabs;
    [GenerateProperty] private int _selectedTicketTabIndex;
    [GenerateProperty] private bool _isPopulateTicket;
    [GenerateProperty] private ENTicketOperations _ticketOperation;
    [GenerateProperty] private ComplexOrderQuickEntryViewModel _complexOrderQuickEntryViewModel;
    [GenerateProperty] private ObservableCollection<ComplexOrder> _optionQuotesData;

    /// <summary>
    /// Created once per instance, so each window gets its own identifier.
    /// </summary>
    [GenerateProperty] private Guid _uniqueId = Guid.NewGuid();
    [GenerateProperty] private OptionStrategyFactory _optionStrategyHelper = new();
    [GenerateProperty] private OptionsChainViewType _optionsChainViewType = OptionsChainViewType.TabsMonthsAndExpiryView;
    /// <summary>
    /// Creates a dedicated event-loop thread for this view model; work scheduled on it runs one
    /// item at a time, in order.
    /// </summary>
    [GenerateProperty] private EventLoopScheduler _scheduler = new();
    [GenerateProperty] private List<MarketHoliday> _marketHolidaysList = new();
    /// <summary>
    /// Tab collections are keyed by ExpiryCalendarInfo.Key, so each key can appear only once per
    /// collection.
    /// </summary>
    [GenerateProperty] private ObservableKeyedCollection<string, ExpiryCalendarInfo> _tabItems = new(x => x.Key);
    [GenerateProperty] private ObservableKeyedCollection<string, ExpiryCalendarInfo> _dayTabItems = new(x => x.Key);
    [GenerateProperty] private ObservableCollectionExtended<OptionMktData> _dataSource = new();
    [GenerateProperty] private ObservableCollectionExtended<OptionChainData> _dataSourceFull = new();
    [GenerateProperty] private ObservableCollectionExtended<OptionChainData> _dataSourceComplete = new();
    [GenerateProperty] private ObservableCollection<ExpiryMonthYear> _hideAvblExpiryMonths = new();
    [GenerateProperty] private Subject<Unit> _monthsTabChanged = new();
    [GenerateProperty] private string _waitIndicatorText = "Checking Data...";
    [GenerateProperty] private bool _showDayTabGrid = true;
    [GenerateProperty] private bool _isCallIronCondorEnable = true;
    [GenerateProperty] private bool _isPutIronCondorEnable = true;
    [GenerateProperty] private bool _isPutCondorEnable = true;
    [GenerateProperty] private bool _isCallCondorEnable = true;
    [GenerateProperty] private bool _isPutButterflyEnable = true;
    [GenerateProperty] private bool _isIronButterflyEnable = true;
    [GenerateProperty] private bool _isPutSpreadEnable = true;
    [GenerateProperty] private bool _isCallSpreadEnable = true;
    [GenerateProperty] private bool _isCallPutCalendarEnable = true;
    [GenerateProperty] private bool _isCallButterflyEnable = true;
    [GenerateProperty] private bool _isStranglePutEnable = true;
    [GenerateProperty] private bool _isStrangleCallEnable = true;

    private bool _loadingFromPersistence;
    private bool _isSearchInprogress;
    private OptionSymbolData? _objOptionSymbolData;
    private OptionChainData? _nearAtmContract;
    private OptionMktData? _currentAtmContract;
    private bool _atmCheckInProgress;
    private bool _dataSetInProgress;
    private bool _clearInProgress;

    /// <summary>
    /// Orders expiry groups by their key in ascending order.
    /// </summary>
    private readonly IComparer<IGroup<OptionChainData, string, DateTime>>? _comparer =
        SortExpressionComparer<IGroup<OptionChainData, string, DateTime>>.Ascending(x => x.Key);

    /// <summary>
    /// Orders date strings by plain ascending string comparison, so the order is only chronological
    /// if the strings are in a sortable format.
    /// </summary>
    private readonly IComparer<string> _dateComparer =
        SortExpressionComparer<string>.Ascending(x => x);

    private readonly MarketValueComparer _marketValueComparer = new ();

    private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
    private string _lastSymbolHint = "";
    private string _symbolSearching = "";
    private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new ();
    /// <summary>
    /// Shared lock object for sections that must not run concurrently.
    /// </summary>
    private readonly object _lock = new ();

    /// <summary>
    /// Created lazily by the first access through either ServiceContainer property; both properties
    /// fill this one field, so they always return the same container.
    /// </summary>
    private IServiceContainer? _serviceContainer;

    public OptionsMarketWatchViewModel()
    {
        _logger.Info("{Class} : {Method}, Loading Options Market Watch window.",
            nameof(OptionsMarketWatchViewModel), nameof(OptionsMarketWatchViewModel));

        HideAvblExpiryMonths = new ObservableCollection<ExpiryMonthYear>();
        Name = nameof(OptionsMarketWatchViewModel);

        var stream = Helper.GetL1Provider();
        // ObserveOnDispatcher moves connection state changes onto the UI thread before the bound
        // ConnectionState property is set, stored as the enum's integer value.
        ConnectionStateSubscription = stream.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);

        SelectedTicketTabIndex =
            SetSelectedTicketTabIndex(0);
        // Reads the backing field straight from the settings singleton; every later OptMwSettings
        // read in this constructor uses this instance.
        _optMwSettings = Managers.Settings.Instance.OptMktWatchSettings;

        FlyoutDataContext = new FlyoutViewModel(OptMwSettings.FlyoutControlSettings);
        OptionQuotesData = new ObservableCollection<ComplexOrder>();

        QuoteInfo = new L1Quote();
        QuotesData = new ObservableCollection<L1Quote>
        {
            QuoteInfo
        };
        // Hooks edits to the single quote row, which is also the only item in QuotesData.
        QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;

        MruList = new List<SymbolLookupDetail>();

        // Take saved info
        ExpiryRange = OptMwSettings.DefaultExpiryRange; // Set from saved info
        // The select-all setting overrides the saved expiry range.
        if (OptMwSettings.DefaultSelectAllExpiry) // If default check - true, Set null
        {
            ExpiryRange = null;
        }

        StrikePriceRange = OptMwSettings.DefaultStrikePxRange; // Set from saved info
        if (OptMwSettings.DefaultSelectAllStrikePx) // If default check - true, Set null
        {
            StrikePriceRange = null;
        }

        // A non-empty default criterion wins, otherwise the last-used criterion applies; for
        // example, an empty DefaultSortCriteria with SortCriteria equal to StrikePxDesc selects
        // StrikePxDesc.
        CmbSortCriteria = string.IsNullOrEmpty(OptMwSettings.DefaultSortCriteria)
            ? OptMwSettings.SortCriteria
            : OptMwSettings.DefaultSortCriteria;
        // Only the descending strike criterion turns this off; any other value, including an empty
        // one, gives ascending order.
        IsStrikePxAsc = CmbSortCriteria != Constants.StrikePxDesc;
        ShowStrikePxMultipleOfHalfOnly = OptMwSettings.ShowStrikePxMultipleOfHalfOnly;

        // The ranges and sort settings above must be set first, because each BehaviorSubject is
        // seeded with a filter built from the current values and replays that filter to every new
        // subscriber.
        StrikePriceRangeFilter = new BehaviorSubject<VirtualRequest>(RangeBuildFilter());
        MonthRangeFilter = new BehaviorSubject<Func<string, bool>>(MonthBuildFilter());
        CurrentTabFilter =
            new BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>>(CurrentTabBuildFilter());
        CurrentDayTabFilter = new BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>>(
            CurrentDayTabBuildFilter());

        DataAvailabilityStatus = DataRequestStatus.None;
        StatusContent = string.Empty;

        TabItems?.Clear();
        DayTabItems?.Clear();

        // ViewModelSource.Create builds the DevExpress POCO proxy of the quick entry view model.
        ComplexOrderQuickEntryViewModel = ViewModelSource.Create(() => new ComplexOrderQuickEntryViewModel());

        ResetForTicketPopulate();

        // Change handlers are attached last, after all the collections they read have been
        // created.
        DataSource.CollectionChanged += DataSource_CollectionChanged;
        DayTabItems.CollectionChanged += DayTabItems_CollectionChanged;
    }

    /// <summary>
    /// Null until option symbol data has been assigned.
    /// </summary>
    public object? TicketData => _objOptionSymbolData;

    public WindowSourceType WindowSourceType => WindowSourceType.OptionsMarketWatch;

    public string TicketSymbol { get; private set; }

    public ENTicketType TicketType => ENTicketType.Embedded;

    #region Load and Unload + Destructor + Dispose

    /// <summary>
    /// Only additions trigger a recount here; removals and resets of day tabs do not.
    /// </summary>
    private void DayTabItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add)
            SetLegCountForExpiryTabs();
    }

    /// <summary>
    /// Handles additions only, and only when the event carries the new items.
    /// </summary>
    private void DataSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != NotifyCollectionChangedAction.Add
            || e.NewItems == null)
        {
            return;
        }

        // If items are added due to mkm stored data request responses
        foreach (OptionMktData? item in e.NewItems)
        {
            // Rows without chain data have nothing to mark and are skipped.
            if (item is { OptionChainData: not null })
            {
                // Clears both side markers before the matching legs are reapplied, so a reused row
                // does not keep the marks from earlier legs.
                item.OptionChainData.OptionChainDataPutSide =
                    item.OptionChainData.OptionChainDataCallSide = OptionChainSide.None;

                // A leg matches on symbol, expiry and strike, and must have both a put/call value
                // and a side; these checks test for null only, while IsComplexLegInvalid also
                // rejects empty strings.
                foreach (var comOrder in OptionQuotesData.Where(comOrder =>
                             item.OptionChainData.OptionSymbol == comOrder.LegInfo.OptionSymbol
                             && item.OptionChainData.Expiry == comOrder.LegInfo.ExpiryDate
                             && item.OptionChainData.StrikePrice == comOrder.LegInfo.StrikePrice
                             && comOrder.LegInfo.PutOrCall != null
                             && comOrder.LegInfo.Side != null))
                {
                    UpdateOptionChainSide(comOrder?.LegInfo, NotifyCollectionChangedAction.Add, item);
                }
            }
        }
    }

    #endregion

    #region Required Method for DevExpress MVVM tempalte

    DevExpress.Mvvm.IServiceContainer ISupportServices.ServiceContainer =>
        _serviceContainer ?? (_serviceContainer = new ServiceContainer(this));

    protected IServiceContainer ServiceContainer => _serviceContainer ??= new ServiceContainer(this);

    private ITableViewService TableViewServices => ServiceContainer.GetService<ITableViewService>();

    #endregion

    #region Logic / Business Implementation

    /// <summary>
    /// Keeps the chain's side markers and tab leg counts in step with changes to the complex order
    /// legs.
    /// </summary>
    public void OptionQuotesData_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                UpdateOnAddRemoveLeg(e.NewItems, e.Action);
                break;
            case NotifyCollectionChangedAction.Remove:
                // Counts are zeroed before removal because UpdateOnAddRemoveLeg finishes by
                // recounting through SetLegCountForExpiryTabs; additions skip the reset and are
                // only recounted.
                DayTabItems.ForEach(x => x.NumberOfLegsPopulated = 0);
                UpdateOnAddRemoveLeg(e.OldItems, e.Action);
                break;
            case NotifyCollectionChangedAction.Reset:
                DayTabItems.ForEach(x => x.NumberOfLegsPopulated = 0);
                // A reset drops all legs at once, so the counts are zeroed and the data source is
                // reset instead of handling legs one by one.
                ResetDataSource();
                break;
            case NotifyCollectionChangedAction.Replace:
            // Replaced or moved legs cause no updates here.
            case NotifyCollectionChangedAction.Move:
            default:
                break;
        }
    }

    /// <summary>
    /// Compares symbol, strike and expiry; because null equals null under these lifted comparisons,
    /// two contracts that both lack a value still match on that field.
    /// </summary>
    private bool IsComplexLegExist(OptionChainData? optData, ComplexLegData? legData)
    {
        return optData?.OptionSymbol == legData?.OptionSymbol
               && optData?.StrikePrice == legData?.StrikePrice
               && optData?.Expiry == legData?.ExpiryDate;
    }

    /// <summary>
    /// A null leg, or one with a null or empty put/call or side, counts as invalid.
    /// </summary>
    private bool IsComplexLegInvalid(ComplexLegData? legInfo)
    {
        return string.IsNullOrEmpty(legInfo?.PutOrCall) || string.IsNullOrEmpty(legInfo?.Side);
    }

    /// <summary>
    /// Picks the side of the dominant leg for one contract and put/call type: the largest buy leg
    /// ("1") against the largest sell leg ("2"). For example, buy 5 against sell 3 gives the buy
    /// side, and a tie also goes to buy. With no buy leg, the lifted comparison on null is false,
    /// so the sell leg decides. With neither, the result is None.
    /// </summary>
    private OptionChainSide GetLegSideForOptionChain(ComplexLegData legInfo)
    {
        var highestQtyBuy = GetHighestQtyLeg(legInfo, "1");
        var highestQtySell = GetHighestQtyLeg(legInfo, "2");

        if (highestQtyBuy is null && highestQtySell is null)
            return OptionChainSide.None;

        if (highestQtySell is null || (highestQtyBuy?.Quantity >= highestQtySell?.Quantity))
            return GetOptionChainSide(highestQtyBuy?.PutOrCall, highestQtyBuy?.Side);

        return GetOptionChainSide(highestQtySell?.PutOrCall, highestQtySell?.Side);
    }

    /// <summary>
    /// Filters the legs to the same symbol, strike, expiry and put/call as the given leg, drops
    /// invalid legs, keeps one side and takes the leg with the largest quantity; MaxBy returns null
    /// when nothing matches, and the first leg when quantities tie.
    /// </summary>
    private ComplexLegData? GetHighestQtyLeg(ComplexLegData legInfo, string side)
    {
        return OptionQuotesData?.Where(x =>
                x?.LegInfo?.OptionSymbol == legInfo?.OptionSymbol
                && x?.LegInfo?.StrikePrice == legInfo?.StrikePrice
                && x?.LegInfo?.ExpiryDate == legInfo?.ExpiryDate
                && x?.LegInfo?.PutOrCall == legInfo?.PutOrCall
                && !IsComplexLegInvalid(x.LegInfo))
            ?.Where(x => x?.LegInfo?.Side == side)
            .MaxBy(x => x?.LegInfo?.Quantity)
            ?.LegInfo;
    }

    /// <summary>
    /// Attaches LegInfo_PropertyChanged on add and detaches it on remove, so later edits to a live
    /// leg are tracked and removed legs stop raising updates. Null orders and orders without leg
    /// info are skipped.
    /// </summary>
    private void UpdateOnAddRemoveLeg(System.Collections.IList? items, NotifyCollectionChangedAction type)
    {
        if (items == null)
            return;

        foreach (ComplexOrder? item in items)
        {
            if (item?.LegInfo != null)
            {
                if (type == NotifyCollectionChangedAction.Add)
                    item.LegInfo.PropertyChanged += LegInfo_PropertyChanged;
                else
                    item.LegInfo.PropertyChanged -= LegInfo_PropertyChanged;

                UpdateOptionChainSide(item.LegInfo, type);
            }
        }

        // Runs once after the loop, not once per leg, so a batch of legs triggers a single
        // recount.
        SetLegCountForExpiryTabs();
    }

    #endregion
}
