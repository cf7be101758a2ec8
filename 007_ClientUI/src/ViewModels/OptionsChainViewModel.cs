/*
 * Runs an option chain popup for one underlying symbol. When the parent view model raises its
 * request flag, it registers a level-1 quote for the symbol and subscribes to a cache of option
 * contracts. Added contracts are grouped by maturity month-year into tabs, and the selected tab
 * scrolls to the strike nearest the underlying price. Picking a Put or Call cell (by click, Enter,
 * OK or PopulateOptionContract) hands that contract to the parent and can close the flyout. Sort
 * order flows through a BehaviorSubject into the live subscription, and Closing detaches from the
 * parent, unsubscribes the quote and disposes.
 */
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.ViewModels.Complex;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Client.UI.ViewModels
{
  /// <summary>
  /// DevExpress POCO generation gives the virtual properties change notification and calls
  /// On&lt;Property&gt;Changed methods. OnParentViewModelChanged and OnSelectedSortCriteriaChanged
  /// depend on this and only run on the generated proxy.
  /// </summary>
  [POCOViewModel]
  public class OptionsChainViewModel
      : ISupportParentViewModel, IDisposable
  {

    #region Fields

    /// <summary>
    /// Maps each maturity month-year key to its contracts and is rebuilt on every chain update.
    /// Being a SortedDictionary, it yields tabs in string order of the key, which is not
    /// necessarily calendar order.
    /// </summary>
    private SortedDictionary<string, ObservableCollection<OptionChainData>> SymbolTabbedData;

    // We will get INotifypropertyChanged event raised from this dispatcher, so store the GUI's dispatcher.
    private Dispatcher GUIdispatcher;
    /// <summary>
    /// Holds the tab index captured when the sort criterion changes, so the rebuilt tabs reopen at
    /// the same position. Its value is 0 before any sort change, which selects the first tab.
    /// </summary>
    private int PersistedTabIndex = 0;

    /// <summary>
    /// Stays false until an update reaches a parent IOptionChainData; after that, further updates
    /// no longer auto-scroll.
    /// </summary>
    private bool isL1Aligned;

    #endregion

    #region Public Properties

    public virtual object ParentViewModel { get; set; }
    public virtual object SelectedItem { get; set; }
    public virtual object SelectedCellValue { get; set; }
    public virtual object CurrentItem { get; set; }
    public virtual int SelectedTabIndex { get; set; }
    protected IDispatcherService DispatcherService { get { return this.GetService<IDispatcherService>(); } }

    /// <summary>
    /// Recreated for each chain request. GetMarketPrice and FindNearestToMarketContract read its
    /// DisplayLast, Close and Open prices.
    /// </summary>
    public virtual L1Quote QuoteInfo { get; set; }

    public virtual ObservableCollection<TabItemInfo> TabItems { get; set; } = new ObservableCollection<TabItemInfo>();
    public virtual ComplexOrderQuickEntryViewModel ParentComplexTicketVm { get; set; }

    /// <summary>
    /// Feeds the Sort operator in GetOptionChainData, which re-sorts the chain on each emission.
    /// Because it is a BehaviorSubject, a new subscription starts with the latest comparer.
    /// </summary>
    public virtual BehaviorSubject<SortExpressionComparer<OptionChainData>> SortExpressionComparer { get; set; }
    public virtual string SelectedSortCriteria { get; set; }
    public virtual List<string> SortCriteriaList { get; set; }

    /// <summary>
    /// The current chain pipeline. It is disposed when the parent sets IsDisposeRequired, or on
    /// Dispose.
    /// </summary>
    public System.IDisposable ChainSubscription { get; set; }

    /// <summary>
    /// Starts with no sort expressions and is replaced whenever the sort criterion changes.
    /// </summary>
    private SortExpressionComparer<OptionChainData> ExpiryStrikePxComparer = new SortExpressionComparer<OptionChainData>();

    /// <summary>
    /// Stays empty until PopulateOptionContract sets it; UpdateOrderInfo then copies it onto the
    /// chosen contract.
    /// </summary>
    private string _sideOpenClose = string.Empty;

    #endregion

    #region Constructor
    /// <summary>
    /// Takes the dispatcher of the constructing thread, so the view model must be built on the UI
    /// thread for later Invoke calls to reach the grid.
    /// </summary>
    public OptionsChainViewModel()
    {
      Helper.GetL1Provider();

      GUIdispatcher = Dispatcher.CurrentDispatcher;
      SortExpressionComparer = new BehaviorSubject<SortExpressionComparer<OptionChainData>>(ExpiryStrikePxComparer);
      LoadSortCriteria();
    }
    #endregion

    #region Property Changed

    /// <summary>
    /// Keeps a typed reference when the parent is a complex order ticket, so each chain update can
    /// report all contracts to it. It also listens to any notifying parent for the request and
    /// dispose flags.
    /// </summary>
    protected virtual void OnParentViewModelChanged()
    {
      if (ParentViewModel is ComplexOrderQuickEntryViewModel parentVM)
      {
        this.ParentComplexTicketVm = parentVM;
      }

      var notifyProperty = ParentViewModel as INotifyPropertyChanged;

      if (notifyProperty != null)
      {
        notifyProperty.PropertyChanged += NotifyProperty_PropertyChanged;
      }
    }

    /// <summary>
    /// Reacts to two parent flags. IsCheckForOptionChainData true starts a load, and
    /// IsDisposeRequired true drops the chain subscription. Resetting a flag to false raises this
    /// handler again, but that pass returns at the false check.
    /// </summary>
    private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (ParentViewModel == null)
      {
        return;
      }
      if (ParentViewModel is IOptionChainData parentVM)
      {
        if (e.PropertyName == nameof(IOptionChainData.IsCheckForOptionChainData))
        {
          if (!parentVM.IsCheckForOptionChainData)
          {
            // Pop up of option chain is happening but the data is stale, so do nothing
            return;
          }

          #region Populate the subscription quote info
          // Quote may come back null when the provider has the symbol offline; GetMarketPrice only
          // reads QuoteInfo's own price fields.
          this.QuoteInfo = new L1Quote();

          this.QuoteInfo.Symbol = parentVM.SymbolForChainData;
          this.QuoteInfo.Quote = this.RegisterSymbol(parentVM.SymbolForChainData);

          this.GetOptionChainData(parentVM.SymbolForChainData);

          // Reset this flag to avoid the event getting triggered multiple times for a single popup
          parentVM.IsCheckForOptionChainData = false;

          #endregion PopulateQuoteInfo

        }
        else if (e.PropertyName == nameof(IOptionChainData.IsDisposeRequired))
        {
          if (!parentVM.IsDisposeRequired)
          {
            return;
          }

          // save memory by freeing the subscription
          if (this.ChainSubscription != null)
          {
            // Only the chain subscription ends here. The quote registration stays until Closing
            // unsubscribes it.
            this.ChainSubscription.Dispose();
          }

          // Reset this flag to avoid the event getting triggered multiple times for a single popup
          parentVM.IsDisposeRequired = false;
        }
      }
    }

    #endregion Property Changed

    private L1QuoteData RegisterSymbol(String symbol)
    {
      // Acquire the quote object
      var quote = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);

      if (quote == null)
      {
        // The quote is offline.
        return null;

      }

      return quote;
    }

    /// <summary>
    /// May run on a subscription thread, so clearing and each Add go through the GUI dispatcher
    /// synchronously. Every tab gets the current selection and the commands, and its
    /// PropertyChanged handler copies later selections back to this view model.
    /// </summary>
    private void GenerateDataInTabs()
    {
      if (this.GUIdispatcher != null)
      {
        this.GUIdispatcher.Invoke(() =>
        {
          this.TabItems.Clear();
        });
      }

      foreach (var item in SymbolTabbedData)
      {
        string tabName = item.Key;
        ObservableCollection<OptionChainData> chainData = item.Value;

        if (chainData != null)
        {
          // With the half-strike setting on, the tab shows a filtered copy. For example, a strike
          // of 101.5 % 0.5 is 0, so it is kept, while 101.25 is dropped.
          var tabItem = new TabItemInfo(tabName, true)
          {
            DataSource = Managers.Settings.Instance.OptMktWatchSettings.ShowStrikePxMultipleOfHalfOnly 
            ? chainData.Where(x => x.StrikePrice % 0.5M == 0).ToObservableCollection() : chainData,
            SelectedCellValue = this.SelectedCellValue,
            SelectedItem = this.SelectedItem,
            CanSelectCellCommand = new DelegateCommand<CanSelectCellEventArgs>(x => this.CanSelectCell(x)),
            PreviewKeyDownCommand = new DelegateCommand<KeyEventArgs>(x => this.PreviewKeyDown(x)),
            ViewLoadedCommand = new DelegateCommand<RoutedEventArgs>(x => this.OnViewLaoded(x))
          };

          tabItem.PropertyChanged += TabItem_PropertyChanged;

          if (this.GUIdispatcher != null)
          {
            this.GUIdispatcher.Invoke(() =>
            {
              this.TabItems.Add(tabItem);
            });
          }
        }
      }
    }

    /// <summary>
    /// Aligns only when GetMarketPrice finds a positive price, because with zero there is no row to
    /// be nearest to.
    /// </summary>
    public void OnViewLaoded(RoutedEventArgs e)
    {
      if (this.GetMarketPrice() > 0)
      {
        this.GUIdispatcher.Invoke(() =>
        {
          this.ReAlignToL1();
        });
      }


    }

    /// <summary>
    /// Mirrors the tab's selection into this view model, since UpdateOrderInfo reads SelectedItem
    /// and SelectedCellValue from here rather than from the tab.
    /// </summary>
    private void TabItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (sender != null && sender is TabItemInfo)
      {
        if (e.PropertyName == "SelectedItem")
        {
          this.SelectedItem = (sender as TabItemInfo).SelectedItem;
        }
        else if (e.PropertyName == "SelectedCellValue")
        {
          this.SelectedCellValue = (sender as TabItemInfo).SelectedCellValue;
        }
      }
    }

    public void TabSelectionChanged(TabControlSelectionChangedEventArgs args)
    {
      this.GUIdispatcher.Invoke(() =>
      {
        this.ReAlignToL1();
      });
    }
    /// <summary>
    /// Resets the tabs and sets the default sort before subscribing. On the POCO proxy, that
    /// default makes OnSelectedSortCriteriaChanged emit an expiry-then-strike ascending comparer,
    /// which the subscription then picks up. Only Add changes pass, so updates and removals of
    /// cached contracts do not trigger a rebuild.
    /// </summary>
    private void GetOptionChainData(string symbol)
    {
      SymbolTabbedData = new SortedDictionary<string, ObservableCollection<OptionChainData>>();
      this.TabItems.Clear();
      this.SelectedSortCriteria = Constants.ExpiryAscStrikePxAsc;

      var chainData = Helper.GetOptionChainDataFromProvider<IObservableCache<OptionChainData, String>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);

      ChainSubscription = chainData
        .Connect()
        .WhereReasonsAre(ChangeReason.Add)
        .Sort(SortExpressionComparer)
        .Subscribe(OptionChainDataUpdate =>
        {
          try
          {
            // SortedItems carries the whole sorted set, not just the new items, so the grouping is
            // rebuilt from scratch. Each tab keeps the comparer's order.
            SymbolTabbedData.Clear();

            List<OptionChainData> allChainData = new List<OptionChainData>();
            foreach (var contractData in OptionChainDataUpdate.SortedItems)
            {
              string maturityMonthYear = contractData.Value.MaturityMonthYear;
              // A contract with an empty maturity goes into no tab and is not passed to
              // OptionChainDataLoaded.
              if (!String.IsNullOrEmpty(maturityMonthYear))
              {
                if (!SymbolTabbedData.ContainsKey(maturityMonthYear))
                {
                  ObservableCollection<OptionChainData> newObsCollecton = new ObservableCollection<OptionChainData>();
                  SymbolTabbedData.Add(maturityMonthYear, newObsCollecton);
                }
                SymbolTabbedData[maturityMonthYear].Add(contractData.Value);
                allChainData.Add(contractData.Value);
              }
            }

            if (this.ParentComplexTicketVm != null)
            {
              this.ParentComplexTicketVm.OptionChainDataLoaded.Invoke(this, allChainData); 
            }

            var parentVM = (ParentViewModel as IOptionChainData);
            if (parentVM != null)
            {
              if (SymbolTabbedData.Count > 0)
              {
                this.GenerateDataInTabs();

                // Reapplies the index saved by OnSelectedSortCriteriaChanged, so a re-sort keeps
                // the user on the same tab position.
                if (PersistedTabIndex >= 0)
                {
                  SelectedTabIndex = PersistedTabIndex;
                }

                // The chain is shown only if at least one maturity group exists; the wait
                // indicator is cleared in either case.
                parentVM.IsShowOptionsChain = true;
              }
              else
              {
                parentVM.IsShowOptionsChain = false;
              }

              parentVM.IsWaitIndicatorVisible = false;

              if (!isL1Aligned)
              {
                // isL1Aligned help us in keeping track of the first attempt to align to L1 only,
                // boz if it go in re-align loop it become harder to navigate away from the current position.
                this.GUIdispatcher.Invoke(() =>
                {
                  // Auto scroll to closest to LTP row
                  this.ReAlignToL1();
                });

                isL1Aligned = true;
              }
            }
          }
          catch (Exception ex)
          {
            // The exception is written out and swallowed, so one failing update does not end the
            // subscription.
            System.Console.WriteLine(ex);
          }
        }, ex =>
        {
          // On a stream error the chain and the wait indicator are both hidden, leaving the popup
          // empty rather than spinning.
          var parentVM = (ParentViewModel as IOptionChainData);
          if (parentVM != null)
          {
            parentVM.IsShowOptionsChain = false;
            parentVM.IsWaitIndicatorVisible = false;
          }
        }, () =>
        {

        });
    }

    /// <summary>
    /// Acts only when the parent is an IOptionChainData, the selected row is an OptionChainData and
    /// the selected cell value is a char. 'P' or 'p' picks the put, and any other char picks the
    /// call; for example, 'c' yields CallSymbolData.
    /// </summary>
    public void UpdateOrderInfo()
    {
      if (ParentViewModel == null)
      {
        return;
      }
      var parentVM = (ParentViewModel as IOptionChainData);
      if (parentVM != null && SelectedCellValue != null && SelectedItem != null)
      {
        var _chainData = SelectedItem as OptionChainData;
        if (_chainData != null)
        {
          if (SelectedCellValue is char side)
          {
            OptionSymbolData selectedContract = (Char.ToUpper(side) == 'P') ? _chainData.PutSymbolData : _chainData.CallSymbolData;
            selectedContract.SideOpenClose = this._sideOpenClose;
            parentVM.SetOptionContract(_chainData, selectedContract);

            // The parent decides whether a selection also closes the popup.
            if (parentVM.CloseAfterSelection)
            {
              this.CloseFlyout();
            }
          }
        }
      }
    }

    /// <summary>
    /// Walks up the visual tree from the clicked element to its grid cell editor, and only Put and
    /// Call columns commit a selection. A source that is not a Visual marks the event handled and
    /// does nothing else.
    /// </summary>
    public void RowClick(MouseButtonEventArgs e)
    {
      var currentElement = (e as MouseButtonEventArgs).OriginalSource as Visual;
      if (currentElement != null)
      {
        CellEditorBase cellElement = LayoutTreeHelper.GetVisualParents(currentElement).OfType<CellEditorBase>().FirstOrDefault();
        if (cellElement != null)
        {
          switch (cellElement.Column.Name)
          {
            case "Put":
            case "Call":
              this.UpdateOrderInfo();
              break;
            default:
              break;
          }
        }
      }
      else
      {
        e.Handled = true;
        return;
      }
    }

    /// <summary>
    /// Description cells are never selectable. Other cells can be selected only while no cell is
    /// selected, which keeps at most one cell selected. A refusal clears SelectedCellValue so a
    /// stale side cannot be committed.
    /// </summary>
    public void CanSelectCell(CanSelectCellEventArgs e)
    {
      if (e.Column.Name == "Description")
      {
        e.CanSelectCell = false;
      }
      else
      {
        e.CanSelectCell = (e.View as TableView).GetSelectedCells().Count < 1;
      }
      if (!e.CanSelectCell)
      {
        this.SelectedCellValue = null;
      }
    }

    public void PreviewKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        this.UpdateOrderInfo();
      }
    }

    /// <summary>
    /// Stores the side before committing, so UpdateOrderInfo stamps it onto the chosen contract.
    /// </summary>
    public void PopulateOptionContract(String sideOpenClose)
    {
      this._sideOpenClose = sideOpenClose;
      this.UpdateOrderInfo();
    }

    /// <summary>
    /// OK commits the current selection and then always closes; Cancel closes without committing.
    /// </summary>
    public void OK()
    {
      this.UpdateOrderInfo();

      this.CloseFlyout();
    }

    public void Cancel()
    {
      this.CloseFlyout();
    }

    /// <summary>
    /// PopupDataFilled is set before IsOpen goes false. IsFlyoutClosed is flipped rather than set,
    /// so every close changes its value.
    /// </summary>
    private void CloseFlyout()
    {
      if (ParentViewModel == null)
      {
        return;
      }
      var parentVM = (ParentViewModel as IOptionChainData);
      if (parentVM != null)
      {
        parentVM.PopupDataFilled = true;
        parentVM.IsOpen = false;
        parentVM.IsFlyoutClosed = !parentVM.IsFlyoutClosed;
      }
    }

    /// <summary>
    /// Called once from the constructor; the list order is the order the eight choices are offered.
    /// </summary>
    private void LoadSortCriteria()
    {
      if (SortCriteriaList == null)
      {
        SortCriteriaList = new List<string>();
      }

      SortCriteriaList.Add(Constants.StrikePxAscExpiryAsc);
      SortCriteriaList.Add(Constants.StrikePxAscExpiryDesc);
      SortCriteriaList.Add(Constants.StrikePxDescExpiryAsc);
      SortCriteriaList.Add(Constants.StrikePxDescExpiryDesc);
      SortCriteriaList.Add(Constants.ExpiryAscStrikePxAsc);
      SortCriteriaList.Add(Constants.ExpiryAscStrikePxDesc);
      SortCriteriaList.Add(Constants.ExpiryDescStrikePxAsc);
      SortCriteriaList.Add(Constants.ExpiryDescStrikePxDesc);

    }

    /// <summary>
    /// Saves the tab index, builds the comparer and pushes it to the subject, which re-sorts the
    /// live chain. ExpiryAscStrikePxAsc has no branch of its own and, like any unmatched value,
    /// falls into the final else: expiry ascending, then strike ascending. For example,
    /// StrikePxDescExpiryAsc puts strike 105 before 100, and two equal strikes are ordered by
    /// earlier expiry first.
    /// </summary>
    public void OnSelectedSortCriteriaChanged()
    {
      this.PersistedTabIndex = this.SelectedTabIndex;
      if (SelectedSortCriteria == Constants.StrikePxAscExpiryAsc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Ascending(x => x.StrikePrice)
        .ThenByAscending(x => x.Expiry);
      }
      else if (SelectedSortCriteria == Constants.StrikePxAscExpiryDesc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Ascending(x => x.StrikePrice)
        .ThenByDescending(x => x.Expiry);
      }

      else if (SelectedSortCriteria == Constants.StrikePxDescExpiryAsc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Descending(x => x.StrikePrice)
        .ThenByAscending(x => x.Expiry);
      }

      else if (SelectedSortCriteria == Constants.StrikePxDescExpiryDesc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Descending(x => x.StrikePrice)
        .ThenByDescending(x => x.Expiry);
      }

      else if (SelectedSortCriteria == Constants.ExpiryAscStrikePxDesc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Ascending(x => x.Expiry)
        .ThenByDescending(x => x.StrikePrice);
      }

      else if (SelectedSortCriteria == Constants.ExpiryDescStrikePxAsc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Descending(x => x.Expiry)
        .ThenByAscending(x => x.StrikePrice);
      }
      else if (SelectedSortCriteria == Constants.ExpiryDescStrikePxDesc)
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
        .Descending(x => x.Expiry)
        .ThenByDescending(x => x.StrikePrice);
      }
      else
      {
        ExpiryStrikePxComparer = SortExpressionComparer<OptionChainData>
       .Ascending(x => x.Expiry)
       .ThenByAscending(x => x.StrikePrice);
      }

      // The subject is null after Dispose, so a late criterion change emits nothing.
      if (SortExpressionComparer != null)
      {
        SortExpressionComparer?.OnNext(ExpiryStrikePxComparer);
      }
    }

    //This method returns the effective market price of Underlying symbol
    private double GetMarketPrice()
    {
      if (QuoteInfo == null)
      {
        return 0;
      }

      // The first positive value wins, in the order last, close, open. For example, last 0 and
      // close 101.2 give 101.2, and zero means no usable price.
      if (QuoteInfo.DisplayLast > 0)
      {
        return QuoteInfo.DisplayLast;
      }
      else if (QuoteInfo.Close > 0)
      {
        return QuoteInfo.Close;
      }
      else if (QuoteInfo.Open > 0)
      {
        return QuoteInfo.Open;
      }
      else
      {
        return 0;
      }
    }

    //This method finds the closest row to Market price or to Close price or to Open price
    private OptionChainData FindNearestToMarketContract(List<OptionChainData> _MarketData)
    {
      // Uses the same last, close, open fallback as GetMarketPrice. The list is ordered by strike
      // and Aggregate keeps the earlier row on a tie (<=), so ties go to the lower strike. For
      // example, a price of 102.5 with strikes 100 and 105 gives 100.
      if (_MarketData == null || !_MarketData.Any())
      {
        return null;
      }
      if (QuoteInfo.DisplayLast > 0)
      {
        return _MarketData
          .Where(x => x != null)
          .OrderBy(x => x.StrikePrice)
          .Aggregate((x, y) => Math.Abs(x.StrikePrice - (decimal)QuoteInfo.DisplayLast) <= Math.Abs(y.StrikePrice - (decimal)QuoteInfo.DisplayLast) ? x : y);
      }
      else if (QuoteInfo.Close > 0)
      {
        return _MarketData
          .Where(x => x != null)
          .OrderBy(x => x.StrikePrice)
          .Aggregate((x, y) => Math.Abs(x.StrikePrice - (decimal)QuoteInfo.Close) <= Math.Abs(y.StrikePrice - (decimal)QuoteInfo.Close) ? x : y);
      }
      else if (QuoteInfo.Open > 0)
      {
        return _MarketData
          .Where(x => x != null)
          .OrderBy(x => x.StrikePrice)
          .Aggregate((x, y) => Math.Abs(x.StrikePrice - (decimal)QuoteInfo.Open) <= Math.Abs(y.StrikePrice - (decimal)QuoteInfo.Open) ? x : y);
      }
      else
      {
        return null;
      }
    }

    // Method will try to find closest row to Underlying Price and try to bring in to center view
    public void ReAlignToL1()
    {
      // Returns quietly until tabs exist, the index is in range, a quote is set and the tab has
      // table view services to focus a row with. After Dispose, TabItems is null and this returns
      // at once.
      if (TabItems == null || TabItems.Count <= 0 || SelectedTabIndex < 0 || SelectedTabIndex >= TabItems.Count || this.QuoteInfo == null || TabItems[SelectedTabIndex].TableViewServices == null)
      {
        return;
      }

      var underlyingSymbolchainData = (TabItems[SelectedTabIndex]?.DataSource as ObservableCollection<OptionChainData>);
      if (underlyingSymbolchainData != null && underlyingSymbolchainData != null)
      {
        OptionChainData matchingRow = FindNearestToMarketContract(underlyingSymbolchainData.ToList<OptionChainData>());
        TabItems[this.SelectedTabIndex].TableViewServices?.FocusRow(matchingRow);
      }
    }

    /// <summary>
    /// The parent handler is removed first, so parent flag changes no longer reach this instance
    /// once it is disposed.
    /// </summary>
    public void Closing()
    {
      if (ParentViewModel is INotifyPropertyChanged parentVM)
      {
        parentVM.PropertyChanged -= NotifyProperty_PropertyChanged;
      }

      this.UnSubscribeData(this.QuoteInfo?.Symbol);
    }

    /// <summary>
    /// The symbol is unsubscribed only when one was registered, but Dispose runs in every case.
    /// </summary>
    private void UnSubscribeData(String symbol)
    {
      if (!string.IsNullOrEmpty(symbol))
      {
        Helper.UnSubscribeL1QuoteDataFromProvider(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
      }

      this.Dispose();
    }


    #region Dispose

    /// <summary>
    /// Cleanup handlers and other resources.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.Collect();
    }

    /// <summary>
    /// Dispose pattenized clean up.
    /// </summary>
    /// <param name="disposing">Indicates the API has triggered the clean up process.</param>
    protected virtual void Dispose(bool disposing)
    {
      // If disposing equals true, dispose all managed and unmanaged resources.
      if (disposing)
      {
        // Clears and drops the tabs and the chain subscription. After this, TabItems, the data
        // map, the quote and the comparer subject are all null.
        this.TabItems?.Clear();
        this.ChainSubscription?.Dispose();

        this.SelectedItem = null;
        this.CurrentItem = null;

        TabItems = null;
        SymbolTabbedData = null;
        QuoteInfo = null;
        ExpiryStrikePxComparer = null;
        SortExpressionComparer = null;
        SortCriteriaList = null;

      }
    }

    #endregion Dispose

  }
}
