/*
 * Holds the bindable state and the commands of the options market-watch view model. Each property
 * keeps its value in a backing field. Its setter returns early when EqualityComparer<T>.Default
 * reports the new value equal to the stored one; otherwise it stores the value and raises
 * PropertyChanged with a prebuilt event-args object. Seven setters then call an On...Changed hook,
 * which therefore sees the new value only after bindings have been told: ParentViewModel,
 * SelectedItem, IsStrikePxAsc, CmbSortCriteria, StrikePriceRange, ExpiryRange and
 * SelectedMonthYear. Sorting and filtering are exposed as reactive subjects that pipelines
 * subscribe to, and the commands are created lazily and forward to handler methods of this class.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Client.Global;
using DevExpress.Xpf.Grid;
using Client.UI.Data;
using Client.Global.CustomCollections;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using Client.UI.Interfaces;
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Settings;
using System.Collections.Generic;
using Client.UI.ViewModels.Complex;
using System.Reactive.Disposables;
using DynamicData;
using System;
using DynamicData.Binding;
using System.Reactive.Concurrency;

namespace Client.UI.ViewModels
{
    [GenerateViewModel]
    public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, IDisposable, ISupportTicketPopulate, ISupportServices, INotifyPropertyChanged
    {
        #region PROPERTIES

        /// <summary>
        /// UI Properties
        /// </summary>

        #region public

        public IDisposable ConnectionStateSubscription
        {
            get => _connectionStateSubscription;
            set
            {
                // Every setter below follows this pattern: compare, return without notifying when
                // equal, store, then notify. For IDisposable the default comparer uses reference
                // equality unless the implementing type overrides Equals, so assigning the same
                // subscription object again is silent.
                if (EqualityComparer<IDisposable>.Default.Equals(_connectionStateSubscription, value)) return;
                // Only the reference is replaced. The subscription held before is not disposed
                // here, so code that swaps it must dispose the old handle first or that handle
                // stays live.
                _connectionStateSubscription = value;
                RaisePropertyChanged(ConnectionStateSubscriptionChangedEventArgs);
            }
        }

        /// <summary>
        /// Same ownership rule as ConnectionStateSubscription: the setter neither disposes the
        /// previous grid-data subscription nor starts a new one; it only records and announces the
        /// handle it is given.
        /// </summary>
        public IDisposable GridDataSubscription
        {
            get => _gridDataSubscription;
            set
            {
                if (EqualityComparer<IDisposable>.Default.Equals(_gridDataSubscription, value)) return;
                _gridDataSubscription = value;
                RaisePropertyChanged(GridDataSubscriptionChangedEventArgs);
            }
        }

        /// <summary>
        /// Parent link required by the DevExpress ISupportParentViewModel interface. It is typed as
        /// object, so nothing here checks what kind of parent is assigned.
        /// </summary>
        public object ParentViewModel
        {
            get => _parentViewModel;
            set
            {
                if (EqualityComparer<object>.Default.Equals(_parentViewModel, value)) return;
                _parentViewModel = value;
                RaisePropertyChanged(ParentViewModelChangedEventArgs);
                // The hook runs after PropertyChanged, so bindings already reflect the new parent
                // while OnParentViewModelChanged executes. Assigning the same instance again skips
                // both the notification and the hook.
                OnParentViewModelChanged();
            }
        }

        /// <summary>
        /// L1Quote is compared with whatever Equals it defines. If that is reference equality,
        /// assigning an updated object notifies, but changing fields on the object already stored
        /// does not pass through this setter.
        /// </summary>
        public L1Quote QuoteInfo
        {
            get => _quoteInfo;
            set
            {
                if (EqualityComparer<L1Quote>.Default.Equals(_quoteInfo, value)) return;
                _quoteInfo = value;
                RaisePropertyChanged(QuoteInfoChangedEventArgs);
            }
        }

        /// <summary>
        /// Only replacing the whole collection raises PropertyChanged here. Adding or removing
        /// quotes inside the existing collection is reported solely through the collection's own
        /// CollectionChanged event.
        /// </summary>
        public ObservableCollection<L1Quote> QuotesData
        {
            get => _quotesData;
            set
            {
                if (EqualityComparer<ObservableCollection<L1Quote>>.Default.Equals(_quotesData, value)) return;
                _quotesData = value;
                RaisePropertyChanged(QuotesDataChangedEventArgs);
            }
        }

        /// <summary>
        /// The flyout view model is swapped as a whole object; bindings to its inner properties
        /// follow the new instance only after this notification.
        /// </summary>
        public FlyoutViewModel FlyoutDataContext
        {
            get => _flyoutDataContext;
            set
            {
                if (EqualityComparer<FlyoutViewModel>.Default.Equals(_flyoutDataContext, value)) return;
                _flyoutDataContext = value;
                RaisePropertyChanged(FlyoutDataContextChangedEventArgs);
            }
        }

        /// <summary>
        /// List&lt;T&gt; raises no change events of its own, so editing the current list in place
        /// is invisible to bindings. Only assigning a different list instance causes a refresh.
        /// </summary>
        public List<SymbolLookupDetail> MruList
        {
            get => _mruList;
            set
            {
                if (EqualityComparer<List<SymbolLookupDetail>>.Default.Equals(_mruList, value)) return;
                _mruList = value;
                RaisePropertyChanged(MruListChangedEventArgs);
            }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (EqualityComparer<object>.Default.Equals(_selectedItem, value)) return;
                _selectedItem = value;
                RaisePropertyChanged(SelectedItemChangedEventArgs);
                // OnSelectedItemChanged runs only when the selection actually changes. Selecting
                // the same row object again leaves the hook unrun.
                OnSelectedItemChanged();
            }
        }

        public string PutOrCall
        {
            get => _putOrCall;
            set
            {
                // Strings compare by value, so "C" to "C" is silent, while null and an empty
                // string count as different and each switch between them notifies.
                if (EqualityComparer<string>.Default.Equals(_putOrCall, value)) return;
                _putOrCall = value;
                RaisePropertyChanged(PutOrCallChangedEventArgs);
            }
        }

        public string Side
        {
            get => _side;
            set
            {
                if (EqualityComparer<string>.Default.Equals(_side, value)) return;
                _side = value;
                RaisePropertyChanged(SideChangedEventArgs);
            }
        }

        /// <summary>
        /// Assigning the index that is already stored does nothing, so setting this value again
        /// cannot be used to re-focus the same row.
        /// </summary>
        public int FocusedIndex
        {
            get => _focusedIndex;
            set
            {
                if (EqualityComparer<int>.Default.Equals(_focusedIndex, value)) return;
                _focusedIndex = value;
                RaisePropertyChanged(FocusedIndexChangedEventArgs);
            }
        }

        /// <summary>
        /// A plain count; like every int property here, it notifies only when the number differs,
        /// e.g. 4 to 5 notifies but 4 to 4 does not.
        /// </summary>
        public int TotalExpiryGroupsCount
        {
            get => _totalExpiryGroupsCount;
            set
            {
                if (EqualityComparer<int>.Default.Equals(_totalExpiryGroupsCount, value)) return;
                _totalExpiryGroupsCount = value;
                RaisePropertyChanged(TotalExpiryGroupsCountChangedEventArgs);
            }
        }

        public bool IsStrikePxAsc
        {
            get => _isStrikePxAsc;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isStrikePxAsc, value)) return;
                _isStrikePxAsc = value;
                RaisePropertyChanged(IsStrikePxAscChangedEventArgs);
                // Only a real flip between true and false calls OnIsStrikePxAscChanged; writing
                // the current direction again does not re-trigger it.
                OnIsStrikePxAscChanged();
            }
        }

        /// <summary>
        /// Stored and announced only; nothing in this setter applies the strike filtering itself.
        /// </summary>
        public bool ShowStrikePxMultipleOfHalfOnly
        {
            get => _showStrikePxMultipleOfHalfOnly;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_showStrikePxMultipleOfHalfOnly, value)) return;
                _showStrikePxMultipleOfHalfOnly = value;
                RaisePropertyChanged(ShowStrikePxMultipleOfHalfOnlyChangedEventArgs);
            }
        }

        public int ConnectionState
        {
            get => _connectionState;
            set
            {
                // An int rather than an enum, so any integer is accepted; the setter does no range
                // check.
                if (EqualityComparer<int>.Default.Equals(_connectionState, value)) return;
                _connectionState = value;
                RaisePropertyChanged(ConnectionStateChangedEventArgs);
            }
        }

        public string CmbSortCriteria
        {
            get => _cmbSortCriteria;
            set
            {
                if (EqualityComparer<string>.Default.Equals(_cmbSortCriteria, value)) return;
                _cmbSortCriteria = value;
                RaisePropertyChanged(CmbSortCriteriaChangedEventArgs);
                // OnCmbSortCriteriaChanged fires after notification and only for a different
                // string; the comparison is ordinal and case-sensitive, so "Strike" and "strike"
                // are distinct values.
                OnCmbSortCriteriaChanged();
            }
        }

        public int? StrikePriceRange
        {
            get => _strikePriceRange;
            set
            {
                // Nullable comparison: null equals null, null differs from any number, and two
                // numbers compare by value. For example 10 to 10 is silent, while 10 to null
                // notifies and calls OnStrikePriceRangeChanged.
                if (EqualityComparer<int?>.Default.Equals(_strikePriceRange, value)) return;
                _strikePriceRange = value;
                RaisePropertyChanged(StrikePriceRangeChangedEventArgs);
                OnStrikePriceRangeChanged();
            }
        }

        /// <summary>
        /// Tab index for the month tabs; the day tabs keep a separate index in SelectedDayTabIndex,
        /// so the two strips can be selected independently.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (EqualityComparer<int>.Default.Equals(_selectedTabIndex, value)) return;
                _selectedTabIndex = value;
                RaisePropertyChanged(SelectedTabIndexChangedEventArgs);
            }
        }

        public int SelectedDayTabIndex
        {
            get => _selectedDayTabIndex;
            set
            {
                if (EqualityComparer<int>.Default.Equals(_selectedDayTabIndex, value)) return;
                _selectedDayTabIndex = value;
                RaisePropertyChanged(SelectedDayTabIndexChangedEventArgs);
            }
        }

        public GridSortInfo SortInfo
        {
            get => _sortInfo;
            set
            {
                // GridSortInfo is compared by the equality the grid type defines; changing members
                // of the stored object does not notify through this property.
                if (EqualityComparer<GridSortInfo>.Default.Equals(_sortInfo, value)) return;
                _sortInfo = value;
                RaisePropertyChanged(SortInfoChangedEventArgs);
            }
        }

        /// <summary>
        /// Settings object replaced as a whole; changes to its members are not announced by this
        /// setter.
        /// </summary>
        public OptionsMarketWatchSettings OptMwSettings
        {
            get => _optMwSettings;
            set
            {
                if (EqualityComparer<OptionsMarketWatchSettings>.Default.Equals(_optMwSettings, value)) return;
                _optMwSettings = value;
                RaisePropertyChanged(OptMwSettingsChangedEventArgs);
            }
        }

        /// <summary>
        /// Keyed collections of ExpiryCalendarInfo indexed by a string key; replacing the
        /// collection notifies, item changes inside it are reported by the collection itself.
        /// </summary>
        public ObservableKeyedCollection<string, ExpiryCalendarInfo> TabItems
        {
            get => _tabItems;
            set
            {
                if (EqualityComparer<ObservableKeyedCollection<string, ExpiryCalendarInfo>>.Default.Equals(_tabItems, value)) return;
                _tabItems = value;
                RaisePropertyChanged(TabItemsChangedEventArgs);
            }
        }

        public ObservableKeyedCollection<string, ExpiryCalendarInfo> DayTabItems
        {
            get => _dayTabItems;
            set
            {
                if (EqualityComparer<ObservableKeyedCollection<string, ExpiryCalendarInfo>>.Default.Equals(_dayTabItems, value)) return;
                _dayTabItems = value;
                RaisePropertyChanged(DayTabItemsChangedEventArgs);
            }
        }

        /// <summary>
        /// Grid rows of OptionMktData. ObservableCollectionExtended is the DynamicData binding
        /// collection, so a pipeline can bind into this instance; replacing it through the setter
        /// does not redirect a pipeline already bound to the old one.
        /// </summary>
        public ObservableCollectionExtended<OptionMktData> DataSource
        {
            get => _dataSource;
            set
            {
                if (EqualityComparer<ObservableCollectionExtended<OptionMktData>>.Default.Equals(_dataSource, value)) return;
                _dataSource = value;
                RaisePropertyChanged(DataSourceChangedEventArgs);
            }
        }

        /// <summary>
        /// Holds OptionChainData, a different row type from DataSource, so the two collections are
        /// filled by separate pipelines.
        /// </summary>
        public ObservableCollectionExtended<OptionChainData> DataSourceFull
        {
            get => _dataSourceFull;
            set
            {
                if (EqualityComparer<ObservableCollectionExtended<OptionChainData>>.Default.Equals(_dataSourceFull, value)) return;
                _dataSourceFull = value;
                RaisePropertyChanged(DataSourceFullChangedEventArgs);
            }
        }

        /// <summary>
        /// Same element type as DataSourceFull but a separate instance; replacing one does not
        /// affect the other.
        /// </summary>
        public ObservableCollectionExtended<OptionChainData> DataSourceComplete
        {
            get => _dataSourceComplete;
            set
            {
                if (EqualityComparer<ObservableCollectionExtended<OptionChainData>>.Default.Equals(_dataSourceComplete, value)) return;
                _dataSourceComplete = value;
                RaisePropertyChanged(DataSourceCompleteChangedEventArgs);
            }
        }

        public EventHandler OnDataSourceCompleteLoaded
        {
            get => _onDataSourceCompleteLoaded;
            set
            {
                // Delegates are equal when their invocation lists hold the same targets and
                // methods in the same order. Using += on this property reads, combines and assigns
                // a new delegate, so each added handler raises a notification, while assigning an
                // equal delegate does not.
                if (EqualityComparer<EventHandler>.Default.Equals(_onDataSourceCompleteLoaded, value)) return;
                _onDataSourceCompleteLoaded = value;
                RaisePropertyChanged(OnDataSourceCompleteLoadedChangedEventArgs);
            }
        }

        /// <summary>
        /// A BehaviorSubject replays its latest value to each new subscriber, so a sort pipeline
        /// built after a comparer was pushed still starts with the current one. Replacing the
        /// subject instance here does not move existing subscribers onto the new subject.
        /// </summary>
        public BehaviorSubject<SortExpressionComparer<OptionMktData>> StrikePxOrExpirySorting
        {
            get => _strikePxOrExpirySorting;
            set
            {
                if (EqualityComparer<BehaviorSubject<SortExpressionComparer<OptionMktData>>>.Default.Equals(_strikePxOrExpirySorting, value)) return;
                _strikePxOrExpirySorting = value;
                RaisePropertyChanged(StrikePxOrExpirySortingChangedEventArgs);
            }
        }

        /// <summary>
        /// VirtualRequest is the DynamicData type carrying a start index and a size, so this
        /// subject describes a window of rows to keep rather than a predicate.
        /// </summary>
        public BehaviorSubject<VirtualRequest> StrikePriceRangeFilter
        {
            get => _strikePriceRangeFilter;
            set
            {
                if (EqualityComparer<BehaviorSubject<VirtualRequest>>.Default.Equals(_strikePriceRangeFilter, value)) return;
                _strikePriceRangeFilter = value;
                RaisePropertyChanged(StrikePriceRangeFilterChangedEventArgs);
            }
        }

        /// <summary>
        /// Each value pushed is a predicate over strings and replaces the previous one for all
        /// subscribers; subscribers attached later receive the latest predicate immediately.
        /// </summary>
        public BehaviorSubject<Func<string, bool>> MonthRangeFilter
        {
            get => _monthRangeFilter;
            set
            {
                if (EqualityComparer<BehaviorSubject<Func<string, bool>>>.Default.Equals(_monthRangeFilter, value)) return;
                _monthRangeFilter = value;
                RaisePropertyChanged(MonthRangeFilterChangedEventArgs);
            }
        }

        /// <summary>
        /// Predicate over DynamicData groups whose items are OptionChainData keyed by string and
        /// whose group key is a DateTime; it selects which groups the current month tab keeps.
        /// </summary>
        public BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>> CurrentTabFilter
        {
            get => _currentTabFilter;
            set
            {
                if (EqualityComparer<BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>>>.Default.Equals(_currentTabFilter, value)) return;
                _currentTabFilter = value;
                RaisePropertyChanged(CurrentTabFilterChangedEventArgs);
            }
        }

        /// <summary>
        /// Same shape as CurrentTabFilter but a separate subject, so the day tab strip and the
        /// month tab strip can apply different group predicates at the same time.
        /// </summary>
        public BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>> CurrentDayTabFilter
        {
            get => _currentDayTabFilter;
            set
            {
                if (EqualityComparer<BehaviorSubject<Func<IGroup<OptionChainData, string, DateTime>, bool>>>.Default.Equals(_currentDayTabFilter, value)) return;
                _currentDayTabFilter = value;
                RaisePropertyChanged(CurrentDayTabFilterChangedEventArgs);
            }
        }

        public int? ExpiryRange
        {
            get => _expiryRange;
            set
            {
                if (EqualityComparer<int?>.Default.Equals(_expiryRange, value)) return;
                _expiryRange = value;
                RaisePropertyChanged(ExpiryRangeChangedEventArgs);
                // Same nullable rules as StrikePriceRange: OnExpiryRangeChanged runs only when the
                // value really changes, including a change to or from null.
                OnExpiryRangeChanged();
            }
        }

        public List<String> AvblExpiryMonths
        {
            get => _avblExpiryMonths;
            set
            {
                // Plain List<String>; as with MruList, editing it in place raises no notification.
                if (EqualityComparer<List<String>>.Default.Equals(_avblExpiryMonths, value)) return;
                _avblExpiryMonths = value;
                RaisePropertyChanged(AvblExpiryMonthsChangedEventArgs);
            }
        }

        /// <summary>
        /// Observable collection, so additions and removals are announced by the collection even
        /// though this setter only reports replacement of the whole instance.
        /// </summary>
        public ObservableCollection<ExpiryMonthYear> HideAvblExpiryMonths
        {
            get => _hideAvblExpiryMonths;
            set
            {
                if (EqualityComparer<ObservableCollection<ExpiryMonthYear>>.Default.Equals(_hideAvblExpiryMonths, value)) return;
                _hideAvblExpiryMonths = value;
                RaisePropertyChanged(HideAvblExpiryMonthsChangedEventArgs);
            }
        }

        public string SelectedMonthYear
        {
            get => _selectedMonthYear;
            set
            {
                if (EqualityComparer<string>.Default.Equals(_selectedMonthYear, value)) return;
                _selectedMonthYear = value;
                RaisePropertyChanged(SelectedMonthYearChangedEventArgs);
                // OnSelectedMonthYearChanged runs after bindings are notified and only for a
                // different string; choosing the month already selected does not re-run it.
                OnSelectedMonthYearChanged();
            }
        }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isPopupOpen, value)) return;
                _isPopupOpen = value;
                RaisePropertyChanged(IsPopupOpenChangedEventArgs);
            }
        }

        /// <summary>
        /// A plain Subject has no replay: subscribers attached after an OnNext miss that signal,
        /// unlike the BehaviorSubject filters above. Unit carries no data, so only the moment of
        /// the signal matters.
        /// </summary>
        public Subject<System.Reactive.Unit> MonthsTabChanged
        {
            get => _monthsTabChanged;
            set
            {
                if (EqualityComparer<Subject<System.Reactive.Unit>>.Default.Equals(_monthsTabChanged, value)) return;
                _monthsTabChanged = value;
                RaisePropertyChanged(MonthsTabChangedChangedEventArgs);
            }
        }

        public string WaitIndicatorText
        {
            get => _waitIndicatorText;
            set
            {
                // Text and visibility of the wait indicator are separate properties, so changing
                // the text alone does not show or hide it.
                if (EqualityComparer<string>.Default.Equals(_waitIndicatorText, value)) return;
                _waitIndicatorText = value;
                RaisePropertyChanged(WaitIndicatorTextChangedEventArgs);
            }
        }

        public bool IsWaitIndicatorVisible
        {
            get => _isWaitIndicatorVisible;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isWaitIndicatorVisible, value)) return;
                _isWaitIndicatorVisible = value;
                RaisePropertyChanged(IsWaitIndicatorVisibleChangedEventArgs);
            }
        }

        /// <summary>
        /// Visibility flags for the month tabs and grid and for the day tab header and grid are
        /// independent bools; setting one does not change the others.
        /// </summary>
        public bool ShowTabAndGrid
        {
            get => _showTabAndGrid;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_showTabAndGrid, value)) return;
                _showTabAndGrid = value;
                RaisePropertyChanged(ShowTabAndGridChangedEventArgs);
            }
        }

        public bool ShowDayTabHeader
        {
            get => _showDayTabHeader;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_showDayTabHeader, value)) return;
                _showDayTabHeader = value;
                RaisePropertyChanged(ShowDayTabHeaderChangedEventArgs);
            }
        }

        public bool ShowDayTabGrid
        {
            get => _showDayTabGrid;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_showDayTabGrid, value)) return;
                _showDayTabGrid = value;
                RaisePropertyChanged(ShowDayTabGridChangedEventArgs);
            }
        }

        public DataRequestStatus DataAvailabilityStatus
        {
            get => _dataAvailabilityStatus;
            set
            {
                // Compared with the default equality of DataRequestStatus; writing the current
                // status again raises nothing.
                if (EqualityComparer<DataRequestStatus>.Default.Equals(_dataAvailabilityStatus, value)) return;
                _dataAvailabilityStatus = value;
                RaisePropertyChanged(DataAvailabilityStatusChangedEventArgs);
            }
        }

        public string StatusContent
        {
            get => _statusContent;
            set
            {
                if (EqualityComparer<string>.Default.Equals(_statusContent, value)) return;
                _statusContent = value;
                RaisePropertyChanged(StatusContentChangedEventArgs);
            }
        }

        /// <summary>
        /// Stored and announced only; no initialization runs from this setter.
        /// </summary>
        public bool DataGridTabsInitialized
        {
            get => _dataGridTabsInitialized;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_dataGridTabsInitialized, value)) return;
                _dataGridTabsInitialized = value;
                RaisePropertyChanged(DataGridTabsInitializedChangedEventArgs);
            }
        }

        public bool IsCallIronCondorEnable
        {
            get => _isCallIronCondorEnable;
            set
            {
                // Each strategy enable flag from here down is an independent bool with its own
                // notification; the setters do not derive any flag from another, so enabling one
                // strategy leaves the rest as they were.
                if (EqualityComparer<bool>.Default.Equals(_isCallIronCondorEnable, value)) return;
                _isCallIronCondorEnable = value;
                RaisePropertyChanged(IsCallIronCondorEnableChangedEventArgs);
            }
        }

        public bool IsPutIronCondorEnable
        {
            get => _isPutIronCondorEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isPutIronCondorEnable, value)) return;
                _isPutIronCondorEnable = value;
                RaisePropertyChanged(IsPutIronCondorEnableChangedEventArgs);
            }
        }

        public bool IsPutCondorEnable
        {
            get => _isPutCondorEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isPutCondorEnable, value)) return;
                _isPutCondorEnable = value;
                RaisePropertyChanged(IsPutCondorEnableChangedEventArgs);
            }
        }

        public bool IsCallCondorEnable
        {
            get => _isCallCondorEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isCallCondorEnable, value)) return;
                _isCallCondorEnable = value;
                RaisePropertyChanged(IsCallCondorEnableChangedEventArgs);
            }
        }

        public bool IsPutButterflyEnable
        {
            get => _isPutButterflyEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isPutButterflyEnable, value)) return;
                _isPutButterflyEnable = value;
                RaisePropertyChanged(IsPutButterflyEnableChangedEventArgs);
            }
        }

        public bool IsIronButterflyEnable
        {
            get => _isIronButterflyEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isIronButterflyEnable, value)) return;
                _isIronButterflyEnable = value;
                RaisePropertyChanged(IsIronButterflyEnableChangedEventArgs);
            }
        }

        public bool IsPutSpreadEnable
        {
            get => _isPutSpreadEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isPutSpreadEnable, value)) return;
                _isPutSpreadEnable = value;
                RaisePropertyChanged(IsPutSpreadEnableChangedEventArgs);
            }
        }

        public bool IsCallSpreadEnable
        {
            get => _isCallSpreadEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isCallSpreadEnable, value)) return;
                _isCallSpreadEnable = value;
                RaisePropertyChanged(IsCallSpreadEnableChangedEventArgs);
            }
        }

        public bool IsCallPutCalendarEnable
        {
            get => _isCallPutCalendarEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isCallPutCalendarEnable, value)) return;
                _isCallPutCalendarEnable = value;
                RaisePropertyChanged(IsCallPutCalendarEnableChangedEventArgs);
            }
        }

        public bool IsCallButterflyEnable
        {
            get => _isCallButterflyEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isCallButterflyEnable, value)) return;
                _isCallButterflyEnable = value;
                RaisePropertyChanged(IsCallButterflyEnableChangedEventArgs);
            }
        }

        public bool IsStranglePutEnable
        {
            get => _isStranglePutEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isStranglePutEnable, value)) return;
                _isStranglePutEnable = value;
                RaisePropertyChanged(IsStranglePutEnableChangedEventArgs);
            }
        }

        public bool IsStrangleCallEnable
        {
            get => _isStrangleCallEnable;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isStrangleCallEnable, value)) return;
                _isStrangleCallEnable = value;
                RaisePropertyChanged(IsStrangleCallEnableChangedEventArgs);
            }
        }

        public bool IsShowTicketTabs
        {
            get => _isShowTicketTabs;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isShowTicketTabs, value)) return;
                _isShowTicketTabs = value;
                // Ticket tab visibility and the selected ticket tab index are set separately;
                // changing the index does not open the tabs.
                RaisePropertyChanged(IsShowTicketTabsChangedEventArgs);
            }
        }

        public int SelectedTicketTabIndex
        {
            get => _selectedTicketTabIndex;
            set
            {
                if (EqualityComparer<int>.Default.Equals(_selectedTicketTabIndex, value)) return;
                _selectedTicketTabIndex = value;
                RaisePropertyChanged(SelectedTicketTabIndexChangedEventArgs);
            }
        }

        public bool IsPopulateTicket
        {
            get => _isPopulateTicket;
            set
            {
                if (EqualityComparer<bool>.Default.Equals(_isPopulateTicket, value)) return;
                _isPopulateTicket = value;
                RaisePropertyChanged(IsPopulateTicketChangedEventArgs);
            }
        }

        /// <summary>
        /// Ticket operation stored as its enum value; assigning the current value is silent.
        /// </summary>
        public ENTicketOperations TicketOperation
        {
            get => _ticketOperation;
            set
            {
                if (EqualityComparer<ENTicketOperations>.Default.Equals(_ticketOperation, value)) return;
                _ticketOperation = value;
                RaisePropertyChanged(TicketOperationChangedEventArgs);
            }
        }

        /// <summary>
        /// Replacing the quick-entry view model notifies bindings, but the previous instance is
        /// neither disposed nor detached by this setter.
        /// </summary>
        public ComplexOrderQuickEntryViewModel ComplexOrderQuickEntryViewModel
        {
            get => _complexOrderQuickEntryViewModel;
            set
            {
                if (EqualityComparer<ComplexOrderQuickEntryViewModel>.Default.Equals(_complexOrderQuickEntryViewModel, value)) return;
                _complexOrderQuickEntryViewModel = value;
                RaisePropertyChanged(ComplexOrderQuickEntryViewModelChangedEventArgs);
            }
        }

        /// <summary>
        /// As with QuotesData, only replacing the collection notifies here; item changes are
        /// reported by the collection itself.
        /// </summary>
        public ObservableCollection<ComplexOrder> OptionQuotesData
        {
            get => _optionQuotesData;
            set
            {
                if (EqualityComparer<ObservableCollection<ComplexOrder>>.Default.Equals(_optionQuotesData, value)) return;
                _optionQuotesData = value;
                RaisePropertyChanged(OptionQuotesDataChangedEventArgs);
            }
        }

        #endregion

        #endregion

        #region COMMANDS

        #region PUBLIC

        /// <summary>
        /// Each command is built on first read and cached in its backing field, so every binding
        /// receives the same instance. The null can-execute argument means the command always
        /// reports that it can run.
        /// </summary>
        public DelegateCommand ViewLoadedCommand => viewLoadedCommand ?? (viewLoadedCommand = new DelegateCommand(ViewLoaded, null, true));

        public DelegateCommand TabSelectionChangedCommand => tabSelectionChangedCommand ?? (tabSelectionChangedCommand = new DelegateCommand(TabSelectionChanged, null, true));

        public DelegateCommand DayTabSelectionChangedCommand => dayTabSelectionChangedCommand ?? (dayTabSelectionChangedCommand = new DelegateCommand(DayTabSelectionChanged, null, true));

        /// <summary>
        /// The lambda passes the bound string unchanged to SearchSymbol; any validation of the text
        /// happens there, not in the command.
        /// </summary>
        public DelegateCommand<string> SearchSymbolCommand => searchSymbolCommand ?? (searchSymbolCommand = new DelegateCommand<string>(val => SearchSymbol(val), null, true));

        /// <summary>
        /// Same forwarding as SearchSymbolCommand, but to SearchSymbolChosen, so typing and
        /// choosing a symbol reach different handlers.
        /// </summary>
        public DelegateCommand<string> SearchSymbolChosenCommand => searchSymbolChosenCommand ?? (searchSymbolChosenCommand = new DelegateCommand<string>(val => SearchSymbolChosen(val), null, true));

        public DelegateCommand ShowRecentSubscribedSymbolsCommand => showRecentSubscribedSymbolsCommand ?? (showRecentSubscribedSymbolsCommand = new DelegateCommand(ShowRecentSubscribedSymbols, null, true));

        public DelegateCommand ReAlignToAtmCommand => reAlignToAtmCommand ?? (reAlignToAtmCommand = new DelegateCommand(ReAlignToAtm, null, true));

        public DelegateCommand ClearCommand => clearCommand ?? (clearCommand = new DelegateCommand(Clear, null, true));

        /// <summary>
        /// Forwards the DevExpress grid's group-text event arguments so the handler can write the
        /// display text of a group row back into them.
        /// </summary>
        public DelegateCommand<CustomGroupDisplayTextEventArgs> CustomGroupDisplayTextCommand => customGroupDisplayTextCommand ?? (customGroupDisplayTextCommand = new DelegateCommand<CustomGroupDisplayTextEventArgs>(args => CustomGroupDisplayText(args), null, true));

        /// <summary>
        /// The TableViewCommands argument supplied by the view is passed as is to
        /// PutOrCallShortcutKeyPressed.
        /// </summary>
        public DelegateCommand<TableViewCommands> PutOrCallShortcutKeyPressedCommand => putOrCallShortcutKeyPressedCommand ?? (putOrCallShortcutKeyPressedCommand = new DelegateCommand<TableViewCommands>(args => PutOrCallShortcutKeyPressed(args), null, true));

        public DelegateCommand ShowMonthSelectorPopupCommand => showMonthSelectorPopupCommand ?? (showMonthSelectorPopupCommand = new DelegateCommand(ShowMonthSelectorPopup, null, true));

        #endregion
        #endregion
    }
}
