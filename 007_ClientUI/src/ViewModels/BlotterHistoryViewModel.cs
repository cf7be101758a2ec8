/*
 * Abstract, paged view model for archived order history: subclasses supply GetData, and this class
 * turns the user's filter choices into an ArchiveFilterSet, fetches one page and replaces Data
 * with it. OnLoad runs once: it subscribes to the provider's connection state, loads market
 * holidays, which every business-day helper reads, and then runs the first ApplyFilter.
 * ViewModel_PropertyChanged is not attached in the constructor; ApplyFilter attaches it when it
 * finishes and detaches it while it runs. Once attached, page changes reload data and filter edits
 * only set IsFilterChanged. Date bounds are converted from the user's chosen time zone to UTC
 * before they are sent, and the same offset feeds TransactTimeExpression.
 */
using Client.Global.Extensions;
using Client.Global.Constants;
using Client.Providers.Utilities;
using Client.Providers.Interfaces;
using Client.UI.Settings;
using Client.UI.Utilities;
using DevExpress.Mvvm.CodeGenerators;
using Microsoft.CSharp.RuntimeBinder;
using NLog;
using ReportExporter.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Client.UI.Services;
using Client.UI.Data;
using Client.Communication;
using Client.LibBO.Transactional;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Documents;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.LibBO.DTOs;

namespace Client.UI.ViewModels
{
    [GenerateViewModel]
    public abstract partial class BlotterHistoryViewModel<T> : StateAwareViewModel, Interfaces.IDefaultInputBinding where T : class
    {
        /// <summary>
        /// String values sent in filters on the boolean fields isOptionTrade and isComplexTrade.
        /// </summary>
        private const string True = "true";
        private const string False = "false";
        private const string ApplyFilterTooptip = "Apply Filter";
        private const string FilterAppliedTooltip = "Filter Applied";
        /// <summary>
        /// CanRejectSymbol rejects only when the count is already above this value, so a list of 10
        /// can still grow to 11; at 11 any further Enter is rejected.
        /// </summary>
        private const int MaxSymbolSearch = 10;
        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Created in OnLoad and disposed by Unsubscribe when the dispatcher shuts down.
        /// </summary>
        private IDisposable connectionStateSubscription;
        /// <summary>
        /// Static, so every new instance replaces the one shared service that
        /// BarModel_PropertyChanged uses.
        /// </summary>
        private static CustomMessageBoxService MessageBoxService;
        private IMarketHolidaysService holidayService;
        /// <summary>
        /// Holiday dates with the time cut to midnight; null until OnLoad fills them, and
        /// IsNonWorkingDay reads them directly.
        /// </summary>
        private List<DateTime> holidays;
        /// <summary>
        /// Set only after the first ApplyFilter in OnLoad; if the holiday load throws first, it
        /// stays false and the next OnLoad retries.
        /// </summary>
        private bool isLoaded;

        [GenerateProperty]
        private ObservableCollection<T> _data = new ObservableCollection<T>();

        [GenerateProperty]
        private object _parameter;

        [GenerateProperty]
        private HistoricalOrdersWindowSettings _historicalOrdersWindowSettings;

        [GenerateProperty]
        private GeneralSettings _generalSettingsWindowSettings;

        [GenerateProperty]
        private InputBindingCollection _defaultInputBindings;
        /// <summary>
        /// Integer cast of the provider's connection state, updated on the dispatcher.
        /// </summary>
        [GenerateProperty]
        private int _connectionState;
        [GenerateProperty]
        private ObservableCollection<object> _visibleData = new ObservableCollection<object>();
        
        /// <summary>
        /// Built by UpdateTransactTimeExpression; with an offset of -4 it reads
        /// AddHours([TransactTime], -4).
        /// </summary>
        [GenerateProperty]
        private string _transactTimeExpression;

        [GenerateProperty]
        private ReportProgressBarModel _progressBarModel;

        [GenerateProperty]
        private object _parentViewModel;

        [GenerateProperty]
        private string _searchedString;

        [GenerateProperty]
        private string _filterString;

        [GenerateProperty]
        private bool _isFilterEnabled;

        [GenerateProperty]
        private bool _isLocateAllowedPermission;

        [GenerateProperty]
        private bool _isLoadingData;

        [GenerateProperty]
        private bool _isCustomDateSelectorOpen;

        [GenerateProperty]
        private string _selectedDateDescription;

        /// <summary>
        /// StartDate and EndDate are derived in SetDatesBySelectedDescription at each ApplyFilter;
        /// the Custom dates below are what the user enters in the selector.
        /// </summary>
        [GenerateProperty]
        private DateTime? _startDate;

        [GenerateProperty]
        private DateTime? _endDate;

        [GenerateProperty]
        private DateTime? _customStartDate;

        [GenerateProperty]
        private DateTime? _customEndDate;

        /// <summary>
        /// Custom dates are limited to yesterday at most.
        /// </summary>
        [GenerateProperty]
        private DateTime _maxCustomDate = DateTime.Today.AddDays(-1);

        /// <summary>
        /// Initial value in calendar days; OnLoad replaces it with the date 90 business days back.
        /// </summary>
        [GenerateProperty]
        private DateTime _minCustomDate = DateTime.Today.AddDays(-90);

        [GenerateProperty]
        private bool _isCustomDateOkButtonEnabled;

        [GenerateProperty]
        private string _symbol;

        /// <summary>
        /// Any add, remove or clear here sets IsFilterChanged through Symbols_CollectionChanged.
        /// </summary>
        [GenerateProperty]
        private ObservableCollection<string> _symbols = new ObservableCollection<string>();

        /// <summary>
        /// For these selection lists, null, empty or a full selection adds no filter in
        /// GenerateFilters; only a partial selection narrows the query.
        /// </summary>
        [GenerateProperty]
        private List<object> _accounts;

        [GenerateProperty]
        private List<object> _sides;

        /// <summary>
        /// Both values selected is the full set, so by default no equity/option filter is sent.
        /// </summary>
        [GenerateProperty]
        private List<object> _optionTypes = new List<object> { "Equity", "Options" };

        [GenerateProperty]
        private List<object> _statusDescriptions;

        [GenerateProperty]
        private List<object> _orderTypes;

        [GenerateProperty]
        private List<object> _destinations;

        /// <summary>
        /// Persisted through GetState and SetState; a change reloads from page 0 once the handler
        /// is attached.
        /// </summary>
        [GenerateProperty]
        private int _pageSize = 25;

        /// <summary>
        /// Zero-based here; ApplyFilter passes PageIndex + 1 to GetData.
        /// </summary>
        [GenerateProperty]
        private int _pageIndex;

        [GenerateProperty]
        private int _totalItemsCount;

        /// <summary>
        /// Set by edits to filter fields and cleared at the start of each ApplyFilter.
        /// </summary>
        [GenerateProperty]
        private bool _isFilterChanged;

        [GenerateProperty]
        private ObservableCollection<System.Dynamic.ExpandoObject> _routes = new ObservableCollection<ExpandoObject>();

        public BlotterHistoryViewModel()
        {
            // The archive service is built with the current user's description and booth ID from
            // StaticData.
            ArchiveDataService = new ArchiveDataService(StaticData.Instance.OriginatingUserDesc, StaticData.Instance.BoothID);
            holidayService = new MarketHolidaysService();
            MessageBoxService = new CustomMessageBoxService();

            ProgressBarModel = new ReportProgressBarModel();
            ProgressBarModel.PropertyChanged += BarModel_PropertyChanged;
            HistoricalOrdersWindowSettings = Managers.Settings.Instance.HistoricalOrdersWindowSettings;
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;

            // Dispatcher.CurrentDispatcher is the dispatcher of the constructing thread; its
            // shutdown triggers the cleanup in CurrentDispatcher_ShutdownStarted.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            GeneralSettingsWindowSettings.PropertyChanged += GeneralSettingsWindowSettings_PropertyChanged;
            Symbols.CollectionChanged += Symbols_CollectionChanged;

            IsLocateAllowedPermission = Managers.PackageManager.Instance.WindowPermissionIsEnable("BlotterOptionTradeWindow", "IsLocateAllowed");

            // Computes the initial expression; later time zone changes recompute it via
            // GeneralSettingsWindowSettings_PropertyChanged.
            UpdateTransactTimeExpression();
        }

        /// <summary>
        /// Subclasses fetch one page: take is the page size, pageNumber is one-based and filters
        /// come from GenerateFilters; the result's TotalCount and Data fill TotalItemsCount and
        /// Data.
        /// </summary>
        protected abstract Task<ArchiveData<T>> GetData(int take, int pageNumber, ArchiveFilterSet filters);
        protected IArchiveDataService ArchiveDataService { get; private set; }
        
        /// <summary>
        /// Subscribes to the new parent's property changes when it implements
        /// INotifyPropertyChanged, and registers this view model's state with the parent when it is
        /// an IStateInfoHolder.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            var parent = this.ParentViewModel as INotifyPropertyChanged;

            if (this.ParentViewModel != null)
            {
                if (parent != null)
                {
                    parent.PropertyChanged += NotifyProperty_ParentPropertyChanged;
                }
            }

            var parent2 = this.ParentViewModel as Interfaces.IStateInfoHolder;
            if (parent2 != null)
            {
                parent2.RegisterState(this);
            }
        }

        private void NotifyProperty_ParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel != null)
            {
                if (ParentViewModel is TabForOptionTradeViewModel)
                {
                    switch (e.PropertyName)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when the progress model reports a file error: it resets the bar and shows
        /// the error text. The flag is cleared first so later notifications from the model do not
        /// show the same error again.
        /// </summary>
        private void BarModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ProgressBarModel.IsFileError)
            {
                ProgressBarModel.IsFileError = false;
                ProgressBarModel.ShowProgressbar = false;
                ProgressBarModel.ProgressValue = 0;

                // Invoke runs the dialog synchronously on the message box service's dispatcher.
                MessageBoxService.Dispatcher.Invoke(() => MessageBoxService.ShowMessage(ProgressBarModel.ErrorMsg, "Error", DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error));
            }
        }

        private void GeneralSettingsWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GeneralSettings.TimeZone):
                // An empty property name means all properties changed, so the expression is
                // rebuilt then too.
                case "":
                    UpdateTransactTimeExpression();
                    break;
            }
        }

        /// <summary>
        /// Disposes the connection subscription and detaches the handlers attached in the
        /// constructor and in ApplyFilter.
        /// </summary>
        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            _logger.Info("{Class} : {Method}, Closing window", nameof(BlotterHistoryViewModel<T>), nameof(CurrentDispatcher_ShutdownStarted));
            Unsubscribe();
            Managers.Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettingsWindowSettings_PropertyChanged;
            PropertyChanged -= ViewModel_PropertyChanged;
            Symbols.CollectionChanged -= Symbols_CollectionChanged;
        }

        /// <summary>
        /// Central reaction to this view model's own property changes; it only runs between
        /// ApplyFilter calls, since ApplyFilter detaches it while loading.
        /// </summary>
        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CustomStartDate):
                case nameof(CustomEndDate):
                    SetCustomDateOkButtonAvailability();
                    break;
                case nameof(SelectedDateDescription):
                    ClearCustomDatesForPredefined();
                    IsFilterChanged = true;
                    break;
                case nameof(PageIndex):
                    // Loads the selected page while keeping the current filters.
                    await ApplyFilter(PageIndex);
                    break;
                case nameof(PageSize):
                    // A new page size invalidates the current page, so data reloads from page 0.
                    await ApplyFilter();
                    break;
                case nameof(Accounts):
                case nameof(Sides):
                case nameof(OptionTypes):
                case nameof(StatusDescriptions):
                case nameof(OrderTypes):
                case nameof(Destinations):
                    IsFilterChanged = true;
                    break;
            }
        }

        private void Symbols_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsFilterChanged = true;
        }

        [GenerateCommand]
        public void RecreateOrder(CommandInfo commandInfo)
        {
                // Forwards the first four arguments under the RecreateOrder command name; Args
                // must hold at least four items.
                CommandInfo commandInfoItem = new CommandInfo()
                {
                    Command = "RecreateOrder",
                    Args = new object[] { commandInfo.Args[0], commandInfo.Args[1], commandInfo.Args[2], commandInfo.Args[3] }
                };

                Managers.ActionManager.Instance.PerformAction(commandInfoItem);
        }

        /// <summary>
        /// Loads only once per instance; later calls return at once.
        /// </summary>
        [GenerateCommand]
        public async Task OnLoad()
        {
            if(isLoaded)
            {
                return;
            }

            try
            {
                // The query request identifies the provider whose connection state is shown; a
                // parameter that is not a QueryRequest leaves ConnectionState unchanged.
                Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionOrder);

                var transactionParameter = Parameter as QueryRequest;
                if (transactionParameter != null)
                {
                    var provider = Providers.GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(transactionParameter.Provider);

                    // ObserveOnDispatcher moves state updates onto the current dispatcher before
                    // ConnectionState is set.
                    connectionStateSubscription = provider.ConnectionState
                        .ObserveOnDispatcher()
                        .Subscribe(x => ConnectionState = (int)x);
                }                
            }
            catch (Exception ex) { _logger.Info(ex, ex.Message); }

            // Holidays must be loaded before ApplyFilter, because the default date range calls
            // GetLastBusinessDay.
            var holidayInfo = await holidayService.GetMarketHolidaysAsync();
            holidays = holidayInfo.Select(x => x.holiday_dt.Date).ToList();
            // Counts back 90 business days, skipping weekends and holidays, to set the earliest
            // selectable custom date.
            MinCustomDate = GetPastBusinessDays(90);

            // The first ApplyFilter also attaches ViewModel_PropertyChanged in its finally block.
            await ApplyFilter();

            isLoaded = true;

            Routes = StaticDataUtility.GetRoutesAssignedToAccounts();
        }

        [GenerateCommand]
        public async Task OnUnload()
        {
            // Only clears the loading flag; a pending GetData call still completes.
            IsLoadingData = false;
        }

        [GenerateCommand]
        public void OpenDateSelector()
        {
            IsCustomDateSelectorOpen = true;
        }

        [GenerateCommand]
        public void OnDateSelectorOpening()
        {
            // Closes the custom date selector if it is open and does nothing otherwise.
            if (IsCustomDateSelectorOpen)
            {
                IsCustomDateSelectorOpen = false;
            }
        }

        [GenerateCommand]
        public void CloseDateSelector()
        {
            IsCustomDateSelectorOpen = false;
        }

        [GenerateCommand]
        public void ClearCustomDates()
        {
            CustomStartDate = null;
            CustomEndDate = null;
        }

        [GenerateCommand]
        public void DateSelectorClosed()
        {
            // Builds the Custom description from the entered dates in short date format, leaving
            // an empty side for a missing date. With neither date it keeps the previous
            // description. Setting it sets IsFilterChanged and keeps the custom dates, since the
            // text starts with Custom.
            SelectedDateDescription = CustomStartDate != null || CustomEndDate != null 
                ? $"Custom {CustomStartDate?.ToString("d") ?? string .Empty} - {CustomEndDate?.ToString("d") ?? string.Empty}" 
                : SelectedDateDescription;
        }

        [GenerateCommand]
        public void AddSymbol(KeyEventArgs args)
        {
            // Enter is marked handled even when the symbol is then rejected.
            args.Handled = args.Key == Key.Enter;

            // Only a fresh Enter press adds a symbol; a held-down key repeat and any symbol
            // CanRejectSymbol refuses are ignored.
            if (args.Key != Key.Enter || args.IsRepeat || CanRejectSymbol(Symbol))
            {
                return;
            }

            Symbols.Add(Symbol);
            // Clears the input box after a successful add.
            Symbol = null;
        }

        [GenerateCommand]
        public void RemoveSymbol(string symbol)
        {
            if (Symbols.Contains(symbol))
            {
                Symbols.Remove(symbol);
            }
        }

        [GenerateCommand]
        public async Task ApplyFilter(int page = 0)
        {
            // Dates are resolved at apply time, so This Week and similar ranges follow the current
            // day.
            SetDatesBySelectedDescription();

            // Detached so that the PageIndex, Data and IsFilterChanged assignments below do not
            // start another load or mark the filter as changed.
            PropertyChanged -= ViewModel_PropertyChanged;
            PageIndex = page;
            // Empties the grid while the page loads.
            Data = new ObservableCollection<T>();

            try
            {
                IsFilterChanged = false;
                IsLoadingData = true;

                ArchiveData<T> orderData = await GetData(PageSize, page + 1, GenerateFilters());

                // TotalItemsCount drives the pager; PageIndex and PageSize changes come back
                // through ViewModel_PropertyChanged.
                TotalItemsCount = orderData?.TotalCount ?? 0;
                Data = new ObservableCollection<T>(orderData.Data);
            }
            catch(Exception ex) { _logger.Info(ex, ex.Message); }
            finally
            {
                IsLoadingData = false;
                // Reattached in finally so reactions resume even after a failed load; the -= and
                // += pair leaves one subscription per completed call.
                PropertyChanged += ViewModel_PropertyChanged;
            }   
        }

        [GenerateCommand]
        public async Task ClearFilter()
        {
            // Resetting fields without the handler avoids marking the filter as changed and
            // reloading once per field; ApplyFilter then reloads from page 0.
            PropertyChanged -= ViewModel_PropertyChanged;

            ClearFilterFields();

            PropertyChanged += ViewModel_PropertyChanged;

            await ApplyFilter();
        }

        private void ClearCustomDatesForPredefined()
        {
            // Clears custom dates only when a non-null description without the Custom prefix is
            // chosen; a null description gives true from ??, so nothing is cleared.
            if (!(SelectedDateDescription?.StartsWith("Custom", StringComparison.Ordinal) ?? true))
            {
                CustomStartDate = null;
                CustomEndDate = null;
            }
        }

        private void SetCustomDateOkButtonAvailability()
        {
            // OK stays enabled while either date is missing and, with both set, only when start is
            // on or before end.
            IsCustomDateOkButtonEnabled = (CustomStartDate == null || CustomEndDate == null) ? true : CustomStartDate <= CustomEndDate;
        }

        /// <summary>
        /// Builds an AND of groups: date bounds, then one OR group per filter list. Each list is
        /// filtered only when it is a partial selection, so picking 2 of 3 sides gives side = a OR
        /// side = b, while all 3 add nothing.
        /// </summary>
        private ArchiveFilterSet GenerateFilters()
        {
            ArchiveFilterSet filters = new();

            if (StartDate != null)
            {
                // The start bound is converted from the chosen time zone to UTC and sent as an
                // inclusive lower limit.
                filters.AddFilter(new ArchiveDataFilter("transactTime", UpdateTransactTime(StartDate).ToString(DateUtils.DateTimeUniversalFormat), ">="));
            }

            if (EndDate != null)
            {
                filters.And().AddFilter(new ArchiveDataFilter("transactTime", UpdateTransactTime(EndDate).ToString(DateUtils.DateTimeUniversalFormat), "<="));
            }

            // Symbols are free text with no full list to compare against, so any entered symbol
            // filters.
            if (Symbols?.Any() ?? false)
            {
                var symbolSet = filters.And().AddSet();

                Symbols?.Select(x => new ArchiveDataFilter("symbol", x, "="))
                        .ForEach(x => symbolSet.Or().AddFilter(x));
            }

            if (Accounts?.Any() ?? false)
            {
                if (Accounts?.Count < StaticData.Instance.CmbAccounts.Count)
                {
                    var accountSet = filters.And().AddSet();

                    Accounts?.Select(x => new ArchiveDataFilter("account", x.ToString(), "="))
                             .ForEach(x => accountSet.Or().AddFilter(x));
                }
            }

            if (Sides?.Any() ?? false)
            {
                if (Sides?.Count < StaticData.Instance.CmbSides.Count)
                {
                    var sideSet = filters.And().AddSet();

                    Sides?.Select(x => new ArchiveDataFilter("side", x.ToString(), "="))
                          .ForEach(x => sideSet.Or().AddFilter(x));
                }
            }

            if (OptionTypes?.Any() ?? false)
            {
                if (OptionTypes?.Count < StaticData.Instance.CmbHistoryOptionTypes.Count)
                {
                    // Contains on List<object> compares by Equals, so the string values match.
                    // Only a single selected type filters; neither value found adds nothing.
                    bool isOption = OptionTypes.Contains("Options");
                    bool isEquity = OptionTypes.Contains("Equity");

                    if (isOption && !isEquity)
                    {
                        // Options matches option trades whether complex or not: (isOptionTrade
                        // true and isComplexTrade false) or (isOptionTrade true and isComplexTrade
                        // true).
                        var optionsSet = filters.And().AddSet();
                        var singleOptionSet = optionsSet.AddSet();

                        singleOptionSet.AddFilter(new ArchiveDataFilter("isOptionTrade", True, "="));
                        singleOptionSet.And().AddFilter(new ArchiveDataFilter("isComplexTrade", False, "="));

                        var multipleOptionSet = optionsSet.Or().AddSet();

                        multipleOptionSet.AddFilter(new ArchiveDataFilter("isOptionTrade", True, "="));
                        multipleOptionSet.And().AddFilter(new ArchiveDataFilter("isComplexTrade", True, "="));
                    }
                    else if (isEquity && !isOption)
                    {
                        // Equity requires both flags false.
                        var equitySet = filters.And().AddSet();

                        equitySet.AddFilter(new ArchiveDataFilter("isOptionTrade", False, "="));
                        equitySet.And().AddFilter(new ArchiveDataFilter("isComplexTrade", False, "="));
                    }
                }
            }

            if (StatusDescriptions?.Any() ?? false)
            {
                if (StatusDescriptions?.Count < StaticData.Instance.OrderStatusDescriptions.Count)
                {
                    var statusSet = filters.And().AddSet();

                    StatusDescriptions?.Select(x => new ArchiveDataFilter("statusDesc", x.ToString(), "="))
                                       .ForEach(x => statusSet.Or().AddFilter(x));
                }
            }

            if (OrderTypes?.Any() ?? false)
            {
                if (OrderTypes?.Count < StaticData.Instance.CmbOrderTypes.Count)
                {
                    var orderTypeSet = filters.And().AddSet();

                    OrderTypes?.Select(x => new ArchiveDataFilter("ordType", x.ToString(), "="))
                             .ForEach(x => orderTypeSet.Or().AddFilter(x));
                }
            }

            if (Destinations?.Any() ?? false)
            {
                if (Destinations?.Count < StaticData.Instance.CmbDestinations.Count)
                {
                    var destinationSet = filters.And().AddSet();

                    Destinations?.Select(x => new ArchiveDataFilter("destination", x.ToString(), "="))
                                 .ForEach(x => destinationSet.Or().AddFilter(x));
                }
            }

            return filters;
        }

        private void SetDatesBySelectedDescription()
        {
            // The "Custom" prefix comes from DateSelectorClosed. Without a custom start or end, the
            // range begins at the last business day; with only an end, it has no start.
            if (SelectedDateDescription?.StartsWith("Custom") ?? false)
            {
                StartDate = CustomStartDate ?? (CustomEndDate.HasValue ? (DateTime?)null : GetLastBusinessDay());
                EndDate = GetEndDateFromCustom();
                return;
            }

            // Predefined descriptions match exactly and have no end bound; null or any other text
            // falls to the default of the last business day onward.
            switch (SelectedDateDescription)
            {
                case "This Week":
                    StartDate = GetThisWeekStartDate();
                    EndDate = null;
                    break;
                case "This Month":
                    StartDate = GetThisMonthStartDate();
                    EndDate = null;
                    break;
                case "This Quarter":
                    StartDate = GetThisQuarterStartDate();
                    EndDate = null;
                    break;
                default:
                    StartDate = GetLastBusinessDay();
                    EndDate = null;
                    break;
            }
        }

        private bool CanRejectSymbol(string symbol)
        {
            // A null Symbols collection makes Contains give null, and null != false is true, so
            // the symbol is rejected. Blanks, duplicates and a list over the limit are rejected
            // too.
            return (string.IsNullOrWhiteSpace(symbol) || Symbols?.Contains(symbol) != false) || Symbols.Count > MaxSymbolSearch;
        }

        /// <summary>
        /// Starts yesterday and steps back over weekends and holidays; on a Monday with no holidays
        /// it returns the previous Friday.
        /// </summary>
        private DateTime GetLastBusinessDay()
        {
            var lastBusinessDay = DateTime.Today.AddDays(-1);

            while (IsNonWorkingDay(lastBusinessDay.Date))
            {
                lastBusinessDay = lastBusinessDay.AddDays(-1);
            }

            return lastBusinessDay;
        }

        /// <summary>
        /// Steps back to Monday, which is today on a Monday and six days ago on a Sunday, then
        /// forward over non-working days, so a Monday holiday gives Tuesday.
        /// </summary>
        private DateTime GetThisWeekStartDate()
        {
            var thisWeekDate = DateTime.Today;

            while (thisWeekDate.DayOfWeek != DayOfWeek.Monday)
            {
                thisWeekDate = thisWeekDate.AddDays(-1);
            }

            while (IsNonWorkingDay(thisWeekDate) && thisWeekDate <= DateTime.Today)
            {
                thisWeekDate = thisWeekDate.AddDays(1);
            }

            return thisWeekDate;
        }

        /// <summary>
        /// Counts business days strictly before fromDate, or today; count 1 on a Monday with no
        /// holidays gives the previous Friday. A zero count throws.
        /// </summary>
        private DateTime GetPastBusinessDays(uint count, DateTime? fromDate = null)
        {
            if (count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            var businessDaysCount = 0;
            var businessDay = fromDate ?? DateTime.Today;

            while (businessDaysCount < count)
            {
                businessDay = businessDay.AddDays(-1);

                if (!IsNonWorkingDay(businessDay))
                {
                    businessDaysCount++;
                }
            }

            return businessDay;
        }

        private DateTime GetThisMonthStartDate()
        {
            // Local first day of the current month, at midnight.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        }

        /// <summary>
        /// Maps the current month to its quarter's first month; May gives April.
        /// </summary>
        private DateTime GetThisQuarterStartDate()
        {
            int quarterStartMonth = 1;

            switch (DateTime.Now.Month)
            {
                case var month when month >= 1 && month <= 3:
                    quarterStartMonth = 1;
                    break;
                case var month when month > 3 && month <= 6:
                    quarterStartMonth = 4;
                    break;
                case var month when month > 6 && month <= 9:
                    quarterStartMonth = 7;
                    break;
                case var month when month > 9 && month <= 12:
                    quarterStartMonth = 10;
                    break;
            }

            return new DateTime(DateTime.Now.Year, quarterStartMonth, 1);
        }

        private DateTime? GetEndDateFromCustom()
        {
            // Without a custom end there is no upper bound.
            if(!CustomEndDate.HasValue) return CustomEndDate;
            // Moves the end to 23:59:59 so the inclusive <= filter covers the whole end day.
            return new DateTime(CustomEndDate.Value.Year, CustomEndDate.Value.Month, CustomEndDate.Value.Day, 23, 59, 59); 
        }

        /// <summary>
        /// holidays.Contains needs exact DateTime equality, so callers pass midnight dates; it
        /// reads holidays without a null check, so OnLoad must have run.
        /// </summary>
        private bool IsNonWorkingDay(DateTime date) => holidays.Contains(date) ||
            date.DayOfWeek == DayOfWeek.Saturday ||
            date.DayOfWeek == DayOfWeek.Sunday;

        private void ClearFilterFields()
        {
            SelectedDateDescription = null;
            CustomStartDate = null;
            CustomEndDate = null;
            StartDate = null;
            EndDate = null;
            Symbol = null;
            Symbols?.Clear();
            Accounts = null;
            Sides = null;
            // Both types selected again means no equity/option filter.
            OptionTypes = new List<object> { "Equity", "Options" };
            StatusDescriptions = null;
            OrderTypes = null;
            Destinations = null;
        }

        private void UpdateTransactTimeExpression()
        {
            // An empty or unknown time zone name falls back to the local zone; a known entry
            // without TimeZoneInfo falls back to UTC.
            var timeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;
            var timeZoneInformation = string.IsNullOrEmpty(timeZone) || !StaticData.Instance.CmbTimeZones.Contains(timeZone) 
                ? TimeZoneInfo.Local 
                : StaticData.Instance.CmbTimeZones[timeZone].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc);
            // The offset is taken at the current moment and written with the invariant culture, so
            // 5.5 hours always prints as 5.5.
            TransactTimeExpression = $"AddHours([TransactTime], {timeZoneInformation.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }

        private DateTime UpdateTransactTime(DateTime? transactTime)
        {
            var timeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;
            var timeZoneInformation = string.IsNullOrEmpty(timeZone) || !StaticData.Instance.CmbTimeZones.Contains(timeZone) 
                ? TimeZoneInfo.Local 
                : StaticData.Instance.CmbTimeZones[timeZone].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc);
            // Subtracting the zone's current offset turns the wall-clock bound into UTC: at offset
            // -5, midnight becomes 05:00. The caller must pass a non-null value.
            return transactTime.Value.AddHours(-timeZoneInformation.GetUtcOffset(DateTime.UtcNow).TotalHours);
        }

        private void Unsubscribe()
        {
            connectionStateSubscription?.Dispose();
            // Parameter is cleared along with the subscription it was used to create.
            Parameter = null;
        }

        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            // PageSize is stored next to the base state so it can be restored.
            state.PageSize = PageSize;
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // Missing values default to 25; Convert.ToInt32 also accepts the stored value as a
            // long. A changed PageSize reloads data once the change handler is attached.
            PageSize = Convert.ToInt32(state.GetValueOrDefault("PageSize", 25L));
        }
    }
}
