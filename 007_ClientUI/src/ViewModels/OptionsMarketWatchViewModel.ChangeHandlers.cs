/*
 * Keeps an options chain grid in step with the symbol, order legs, filters, sorting and tab
 * selection. When the quoted symbol changes, the old feed is unsubscribed, chain data is loaded
 * and the symbol joins a recent-symbols list. When an order leg changes, chain rows are marked on
 * their put and call side. Filter changes push rebuilt predicates into reactive subjects.
 * SetTabData and ReAlignToAtm rebuild the visible rows from DataSourceFull, and share the
 * _dataSetInProgress, _atmCheckInProgress and _loadingFromPersistence flags. A symbol search runs
 * one lookup at a time and then reruns with the newest hint.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using DevExpress.Mvvm;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using DevExpress.Xpf.Grid;
using DynamicData;
using DynamicData.Binding;
using AutoMapper;
using Client.UI.Utilities;
using Client.Global.CustomCollections;
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Interfaces;
using NLog;
using Constants = Client.UI.Data.Constants;

namespace Client.UI.ViewModels;

public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, ISupportTicketPopulate
{
    #region Methods

    /// <summary>
    /// Marks one chain row with the bid or ask side of a leg. A given row is used as is; otherwise
    /// the first DataSource row matching the leg is used. Only the side named by PutOrCall is
    /// overwritten and the other side is kept, so a put leg and a call leg on the same strike can
    /// both show.
    /// </summary>
    private void UpdateOptionChainSide(ComplexLegData? legInfo, NotifyCollectionChangedAction type = NotifyCollectionChangedAction.Add, OptionMktData optionMktData = null)
    {
        if (IsComplexLegInvalid(legInfo))
        {
            return;
        }

        var side = GetLegSideForOptionChain(legInfo);
        var optMktData = optionMktData ?? DataSource
            .Where(x => IsComplexLegExist(x.OptionChainData, legInfo))
            ?.FirstOrDefault();
        if (optMktData is not null)
        {
            optMktData.OptionChainData.OptionChainDataPutSide = legInfo.PutOrCall == "Put"
                ? side
                : optMktData.OptionChainData.OptionChainDataPutSide;

            optMktData.OptionChainData.OptionChainDataCallSide = legInfo.PutOrCall == "Call"
                ? side
                : optMktData.OptionChainData.OptionChainDataCallSide;
        }
    }

    /// <summary>
    /// Side or Quantity changes touch only that leg's row. A change to PutOrCall, ExpiryDate or
    /// StrikePrice can move the leg to another row. So every marker is cleared first and each quote
    /// leg is marked again, which keeps a stale marker from staying on the old row.
    /// </summary>
    private void LegInfo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if ((e.PropertyName is nameof(ComplexLegData.Side)
             or nameof(ComplexLegData.Quantity))
            && sender is ComplexLegData leg)
        {
            UpdateOptionChainSide(leg);
        }
        else if (e.PropertyName is nameof(ComplexLegData.PutOrCall)
                 or nameof(ComplexLegData.ExpiryDate)
                 or nameof(ComplexLegData.StrikePrice))
        {
            ResetDataSource();

            foreach (var quote in OptionQuotesData)
            {
                UpdateOptionChainSide(quote?.LegInfo);
            }

            // Only an expiry change alters how many legs fall under each expiry tab.
            if(e.PropertyName == nameof(ComplexLegData.ExpiryDate))
                SetLegCountForExpiryTabs();
        }
    }

    /// <summary>
    /// Side "1" maps to the bid and "2" to the ask. For example, ("Put", "2") gives PutAsk. Any
    /// other put/call or side value gives None.
    /// </summary>
    private OptionChainSide GetOptionChainSide(string putOrCall, string side)
    {
        return putOrCall switch
        {
            "Call" => side switch
            {
                "1" => OptionChainSide.CallBid,
                "2" => OptionChainSide.CallAsk,
                _ => OptionChainSide.None
            },
            "Put" => side switch
            {
                "1" => OptionChainSide.PutBid,
                "2" => OptionChainSide.PutAsk,
                _ => OptionChainSide.None
            },
            _ => OptionChainSide.None
        };
    }

    private void ResetDataSource()
    {
        // Only rows that carry a marker are written.
        foreach (var data in DataSource.Where(x
                     =>
                     x.OptionChainData.OptionChainDataPutSide !=
                     OptionChainSide.None ||
                     x.OptionChainData.OptionChainDataCallSide !=
                     OptionChainSide.None))
        {
            data.OptionChainData.OptionChainDataPutSide =
                data.OptionChainData.OptionChainDataCallSide =
                    OptionChainSide.None;
        }
    }

    /// <summary>
    /// If loading market holidays fails, the error is logged and the view type and sorting are
    /// still set up, with _marketHolidaysList unchanged.
    /// </summary>
    [GenerateCommand]
    public async void ViewLoaded()
    {
        try
        {
            _marketHolidaysList = await new MarketHolidaysService().GetMarketHolidaysAsync();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }

        SetViewType();
        ApplySorting();
    }

    /// <summary>
    /// The two grouping settings select one of four layouts. ExpiryGroupIndex is 0 where expiries
    /// show as collapsible groups and -1 where they show as tabs; SetTabData groups rows only when
    /// the index is above -1. The reset at the top leaves both tabs hidden and the index at -1 when
    /// there are no settings.
    /// </summary>
    private void SetViewType()
    {
        ExpiryGroupIndex = -1;
        IsMonthTabVisible = false;
        IsExpiriesTabVisible = false;

        if (OptMwSettings == null) return;

        if (OptMwSettings.DefaultGroupByMonth &&
            !OptMwSettings.DefaultGroupByExpiry)
        {
            OptionsChainViewType =
                OptionsChainViewType.TabsMonthsAndCollapsibleExpiryView;
            ExpiryGroupIndex = 0;
            IsMonthTabVisible = true;
            IsExpiriesTabVisible = false;
        }
        else if (OptMwSettings.DefaultGroupByMonth &&
                 OptMwSettings.DefaultGroupByExpiry)
        {
            OptionsChainViewType =
                OptionsChainViewType.TabsMonthsAndExpiryView;
            ExpiryGroupIndex = -1;
            IsMonthTabVisible = true;
            IsExpiriesTabVisible = true;
        }
        else if (!OptMwSettings.DefaultGroupByMonth &&
                 OptMwSettings.DefaultGroupByExpiry)
        {
            OptionsChainViewType = OptionsChainViewType.TabsExpiryView;
            ExpiryGroupIndex = -1;
            IsMonthTabVisible = false;
            IsExpiriesTabVisible = true;
        }
        else if (!OptMwSettings.DefaultGroupByMonth &&
                 !OptMwSettings.DefaultGroupByExpiry)
        {
            OptionsChainViewType =
                OptionsChainViewType.CollapsibleExpiryView;
            ExpiryGroupIndex = 0;
            IsMonthTabVisible = false;
            IsExpiriesTabVisible = false;
        }
    }

    private void OnParentViewModelChanged()
    {
        // Registers this view model with the parent's state holder when the parent supports it.
        if(ParentViewModel is IStateInfoHolder stateInfoHolder)
            stateInfoHolder.RegisterState(this);
    }

    private void OnSelectedMonthYearChanged()
    {
        if (!string.IsNullOrEmpty(SelectedMonthYear))
        {
            // Gives the one-based position of the last month entry that contains the selection.
            // For example, with [Jan, Feb, Mar] and "Feb", the index is 1 and the range is 2. With
            // no match, IndexOf of null gives -1 and the range becomes 0.
            ExpiryRange = AvblExpiryMonths?.IndexOf(AvblExpiryMonths?
                .Where(x => x.Contains(SelectedMonthYear))
                ?.LastOrDefault()) + 1;
            CloseMonthSelectorPopUp();
        }
    }
    private void L1Quote_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(QuoteInfo.Symbol))
        {
            DataGridTabsInitialized = true;

            ResetForTicketPopulate();

            // An empty symbol empties every tab and row collection.
            if (sender is L1Quote quoteInfo
                && string.IsNullOrEmpty(quoteInfo.Symbol))
            {
                TabItems.Clear();
                DayTabItems.Clear();
                DataSource.Clear();
                DataSourceFull.Clear();
                DataSourceComplete.Clear();
            }

            // The previous feed is unsubscribed and replaced with an empty quote before the new
            // symbol is registered.
            if (QuotesData is not null)
            {
                if (!string.IsNullOrEmpty(QuotesData.First().Quote?.OMSSymbol))
                {
                    UnSubscribeData(QuotesData.First().Quote?.OMSSymbol);
                    QuotesData.First().Quote = new L1QuoteData();
                }
            }

            if (QuotesData is not null)
            {
                var value = QuotesData.First().Symbol;
                TicketSymbol = value;
                TicketOperation = ENTicketOperations.SymbolChanged;

                if (!string.IsNullOrEmpty(value))
                {
                    GetOptionMktData(value);
                    QuotesData.First().Quote = RegisterSymbol(value);
                    // New symbols go to the front of the recent list, and a symbol already in the
                    // list is not added again.
                    if (!string.IsNullOrEmpty(value)
                        && _recentSubscribedSymbolsList.FirstOrDefault(x =>
                            x.SymbolTitle == value) == null)
                    {
                        _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail { SymbolTitle = value });
                    }
                }
            }
        }
    }

    #region Filter and Sorting

    /// <summary>
    /// Each subject is handed a freshly built predicate. A subject that is still null is skipped.
    /// </summary>
    public void OnExpiryRangeChanged()
    {
        MonthRangeFilter?.OnNext(MonthBuildFilter());
        CurrentTabFilter?.OnNext(CurrentTabBuildFilter());
        CurrentDayTabFilter?.OnNext(CurrentDayTabBuildFilter());
    }

    public void OnStrikePriceRangeChanged()
    {
        StrikePriceRangeFilter?.OnNext(RangeBuildFilter());

        // Tab data is rebuilt only when rows are already shown.
        if (DataSource is not { Count: > 0 }) return;
        SetTabData();
    }

    public void OnIsStrikePxAscChanged()
    {
        // Points the sort combo at ascending or descending strike so both controls agree.
        CmbSortCriteria = IsStrikePxAsc ? Constants.StrikePxAsc : Constants.StrikePxDesc;
    }

    public void OnCmbSortCriteriaChanged()
    {
        // Any other criterion leaves SortInfo as it was.
        if (CmbSortCriteria == Constants.StrikePxAsc)
        {
            SortInfo = new GridSortInfo("OptionChainData.StrikePrice", ListSortDirection.Ascending);
        }
        else if (CmbSortCriteria == Constants.StrikePxDesc)
        {
            SortInfo = new GridSortInfo("OptionChainData.StrikePrice", ListSortDirection.Descending);
        }

        if (DataSource is not { Count: > 0 }) return;
        ApplySorting();
    }

    [GenerateCommand]
    public void TabSelectionChanged()
    {
        // Runs only while the grid subscription is alive. Day tabs are cleared so that the new
        // filter rebuilds them for the chosen tab.
        if (GridDataSubscription is CompositeDisposable compositeDisposable && !compositeDisposable.IsDisposed)
        {
            DayTabItems?.Clear();
            CurrentTabFilter?.OnNext(CurrentTabBuildFilter());
        }
    }

    [GenerateCommand]
    public void DayTabSelectionChanged()
    {
        if(GridDataSubscription is CompositeDisposable compositeDisposable && !compositeDisposable.IsDisposed)
        {
            // Rows are cleared before the day filter is pushed, so rows from the previous day tab
            // do not remain.
            DataSourceFull?.Clear();
            DataSource?.Clear();
            CurrentDayTabFilter?.OnNext(CurrentDayTabBuildFilter());
        }
    }
    #endregion

    #region Auto Suggest
    /// <summary>
    /// Only one lookup runs at a time, and hints typed meanwhile only update _lastSymbolHint. For
    /// example, "A" starts a lookup. If "AB" and then "ABC" arrive before it ends, the second
    /// continuation sees "ABC" differ from "A" and searches once more for "ABC".
    /// </summary>
    [GenerateCommand]
    public void SearchSymbol(string symbolHint)
    {
        if (symbolHint == null || symbolHint.Trim() == "")
            return;

        _lastSymbolHint = symbolHint.Trim();
        if (!_isSearchInprogress)
        {
            _isSearchInprogress = true;
            _symbolSearching = _lastSymbolHint;
            _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching)
                .ContinueWith(tsk =>
                {
                    // A faulted lookup is logged and leaves MruList as it was. The flag is always
                    // cleared, so later searches can start.
                    if (tsk.IsCompletedSuccessfully)
                        MruList = tsk.Result;
                    else if (tsk.Exception is not null)
                        _logger.Error(tsk.Exception, tsk.Exception.Message);
                    _isSearchInprogress = false;
                })
                .ContinueWith(_ =>
                {
                    if (_lastSymbolHint != _symbolSearching)
                        SearchSymbol(_lastSymbolHint);
                });
        }
    }

    [GenerateCommand]
    public void SearchSymbolChosen(string symbol)
    {
        if(QuoteInfo is not null)
            QuoteInfo.Symbol = symbol;
    }

    [GenerateCommand]
    public void ShowRecentSubscribedSymbols()
    {
        // Shows the recent-subscription list in place of search results.
        MruList = _recentSubscribedSymbolsList;
    }
    #endregion

    /// <summary>
    /// Nothing happens while state is being restored, before the table services exist, or with no
    /// rows shown.
    /// </summary>
    [GenerateCommand]
    public void ReAlignToAtm()
    {
        if (_loadingFromPersistence
            || TableViewServices is null)
        {
            return;
        }

        if (DataSource is not { Count: > 0 }) return;
        // If the contract nearest the market has moved, the rows are rebuilt around it. Otherwise,
        // in the expiry-tab layout, the first ATM row is focused.
        if (CheckAtm(DataSourceFull))
        {
            SetTabData();
            return;
        }

        if (ExpiryGroupIndex < 0)
        {
            var rowIndex = DataSource.FirstOrDefault(x => x.OptionChainData.IsATM);
            if (rowIndex is not null)
                TableViewServices?.FocusRow(rowIndex);
        }
    }

    /// <summary>
    /// Returns true only when a nearest contract is found and it differs from the one stored last
    /// time. In that case it is stored, so a repeat call with the same data returns false.
    /// </summary>
    private bool CheckAtm(IEnumerable<OptionChainData>? source)
    {
        // A call made while a check is already in progress skips the work and returns false.
        if (!_atmCheckInProgress)
        {
            _atmCheckInProgress = true;
            lock (_lock)
            {
                if (source is null)
                {
                    return false;
                }

                var nearAtmContract = FindNearestToMarketContract(source.ToList());
                if (nearAtmContract is not null &&
                    nearAtmContract != _nearAtmContract)
                {
                    _nearAtmContract = nearAtmContract;
                    _atmCheckInProgress = false;
                    return true;
                }
            }
        }

        _atmCheckInProgress = false;
        return false;
    }

    /// <summary>
    /// Rebuilds the visible rows from DataSourceFull. The _dataSetInProgress guard stops a nested
    /// rebuild, and the finally block resets it and the wait indicator even if the rebuild throws.
    /// </summary>
    private void SetTabData()
    {
        if (_loadingFromPersistence
            || TableViewServices is null)
        {
            return;
        }

        if(_dataSetInProgress) return;
        
        IsWaitIndicatorVisible = true;

        _dataSetInProgress = true;

        try
        {
            // Quote feeds for non-ATM rows are unsubscribed before the rows are cleared.
            DataSource?.ForEach(data =>
            { 
                if(!data.OptionChainData.IsATM)
                {
                    Helper.UnSubscribeOptionL1QuoteDataFromProvider(data.OptionChainData.CallSymbolData.Symbol, 
                        data.OptionChainData.CallSymbolData.OSISymbol, 
                        StaticData.Instance.MarketDataAggrementsAccepted);
                    Helper.UnSubscribeOptionL1QuoteDataFromProvider(data.OptionChainData.PutSymbolData.Symbol, 
                        data.OptionChainData.PutSymbolData.OSISymbol, 
                        StaticData.Instance.MarketDataAggrementsAccepted);
                }
            });

            DataSource?.Clear();

            ShowStrikePxMultipleOfHalfOnly = OptMwSettings.ShowStrikePxMultipleOfHalfOnly;

            // With half-strikes only, 101.5 passes (101.5 % 0.5 = 0) and 101.25 is dropped. Either
            // way the rows are ordered by strike.
            var chainData = OptMwSettings.ShowStrikePxMultipleOfHalfOnly
                ? DataSourceFull
                    ?.Where(k => k.StrikePrice % 0.5m == 0)
                    .OrderBy(x => x.StrikePrice)
                    .ToList()
                : DataSourceFull
                    ?.OrderBy(x => x.StrikePrice)
                    .ToList();

            TotalExpiryGroupsCount = 0;

            // In the grouped layout, each expiry is configured on its own, the group count is
            // recorded, and the first group is expanded.
            if (chainData != null && ExpiryGroupIndex > -1)
            {
                var groups = chainData
                    .GroupBy(x => x.Expiry).ToList();

                foreach (var group in groups)
                {
                    var listMktData = ConfigureTabData(group.ToList());
                    DataSource?.AddRange(CloneOptionMktDataList(listMktData));
                }

                TotalExpiryGroupsCount = groups.Count();
                TableViewServices.ExpandGroup(ENGridOperations.ExpandFirstGroup, null);

                // Expiry types are filled in off the UI thread after the rows are added. The loop
                // reads a snapshot of DataSource taken here.
                var rows = DataSource.ToList();
                Task.Run(() =>
                {
                    foreach (var data in rows)
                    {
                        data.OptionChainData.ExpiryCalendarInfo =
                            new ExpiryCalendarInfo(data.OptionChainData.Expiry.ToString("yyyy-MM-dd"));
                        ExpiryTypeHelper.SetExpiryTypes(data.OptionChainData.ExpiryCalendarInfo, _marketHolidaysList);
                    }
                }).ConfigureAwait(false);
            }
            else
            {
                // In the tab layout the whole chain is configured as one list and the current ATM
                // row is focused.
                var listMktData = ConfigureTabData(chainData);
                DataSource?.AddRange(CloneOptionMktDataList(listMktData));

                if (_currentAtmContract is not null)
                    TableViewServices?.FocusRow(_currentAtmContract);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e.Message);
        }
        finally
        {
            _dataSetInProgress = false;
            IsWaitIndicatorVisible = false;
        }
    }
    #endregion
}
