/*
 * Shows time-and-sales trades for one symbol. LoadData subscribes to the symbol's trade feed and
 * L1 quote through Helper, sorts trades newest first by DisplayTradeTime and binds them on the
 * dispatcher into bindedList. BindedList_ListChanged copies those changes into TradeAndSaleList as
 * DTOs paired with the current QuoteData, and the grid reads that list through the RealTimeSource
 * in Data. The symbol can change through search selection with FetchData, a colour-linked window
 * channel, a parent LevelII view model's properties, or restored state. Symbol, _symbolSubscribed,
 * subscription and selectedColor are shared across these paths, and each path drops the old feeds
 * before subscribing to new ones.
 */
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors;
using DynamicData;
using DynamicData.Binding;
using Client.Global.Extensions;
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class TnSViewModel : StateAwareViewModel, ISupportParentViewModel, IDefaultInputBinding
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public BindingList<TradeAndSaleDTO> TradeAndSaleList { get; set; } = new BindingList<TradeAndSaleDTO>();
        public virtual string Symbol { get; set; }
        public virtual bool IsLoadGlobalShortcuts { get; set; } = true;
        public virtual IList<SymbolLookupDetail> MruList { get; set; }

        #region Private Fields
        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        private string _lastSymbolHint = "";
        private string _symbolSearching = "";
        private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new();
        /// <summary>
        /// Holds the trade-feed pipeline; LoadData disposes it before building a new one, and
        /// UnSubscribeFromProvider disposes it on teardown.
        /// </summary>
        private IDisposable subscription;
        private IDisposable linkedWindowSubscription;
        /// <summary>
        /// Replaced on every LoadData; each DTO captures whichever quote object is current when its
        /// trade is added.
        /// </summary>
        private L1QuoteData QuoteData = new L1QuoteData();
        private bool _isSearchInprogress;
        #endregion

        public BindingList<TradeAndSalesData> bindedList { get; set; }
        public RealTimeSource Data { get; set; }

        private string selectedColor { get; set; }

        public virtual Visibility IsLevelII { get; set; }

        /// <summary>
        /// The getter is overridden by the POCO framework, which resolves the service and searches
        /// parent view models first.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox
        {
            get { return null; }
        }

        private string _symbolSubscribed = string.Empty;

        public TnSViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading TnS window.", nameof(TnSViewModel), nameof(TnSViewModel));
            // Shutdown of the UI dispatcher is the teardown point, where the list handler, the
            // colour link and the provider feeds are released.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            bindedList = new BindingList<TradeAndSalesData>();
            bindedList.ListChanged += BindedList_ListChanged;
            Name = $"{nameof(TnSViewModel)}";
            Data = new RealTimeSource()
            {
                DataSource = TradeAndSaleList
            };
        }
        private void BindedList_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only additions and resets are copied across; other change types leave
            // TradeAndSaleList unchanged. An added trade goes to the top, matching the
            // newest-first sort.
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                var tas = bindedList[e.NewIndex];
                TradeAndSaleList.Insert(0, new TradeAndSaleDTO(tas, QuoteData));
            }
            else if (e.ListChangedType == ListChangedType.Reset)
            {
                // A reset rebuilds the displayed list from the bound list, which is already newest first.
                TradeAndSaleList.Clear();
                foreach (var item in bindedList)
                {
                    TradeAndSaleList.Add(new TradeAndSaleDTO(item, QuoteData));
                }
            }
        }

        /// <summary>
        /// Blank or whitespace hints are ignored. The latest trimmed hint is always recorded, but
        /// only one lookup runs at a time.
        /// </summary>
        public void SearchSymbol(string symbolHint)
        {
            if (symbolHint == null || symbolHint.Trim() == "") return;
            _lastSymbolHint = symbolHint.Trim();
            if (!_isSearchInprogress)
            {
                _isSearchInprogress = true;
                _symbolSearching = _lastSymbolHint;
                _symbolLookupService
                    .GetMatchedSymbolsAsync(_symbolSearching)
                    .ContinueWith(tsk =>
                    {
                        // The in-progress flag is cleared first so a failed lookup does not block
                        // later searches.
                        _isSearchInprogress = false;
                        if (tsk.IsFaulted)
                        {
                            _logger.Error(tsk.Exception, "{Class} : {Method}, Symbol lookup failed.", nameof(TnSViewModel), nameof(SearchSymbol));
                            return;
                        }
                        MruList = tsk.Result;
                    })
                    .ContinueWith(tsk =>
                    {
                        // Coalesces typing: if "A" is being looked up and "AB" arrives meanwhile,
                        // "AB" is stored, and once "A" completes this branch starts a lookup for
                        // "AB". Hints in between are skipped.
                        if (_lastSymbolHint != _symbolSearching)
                        {
                            SearchSymbol(_lastSymbolHint);
                        }
                    });
            }
        }
        public void SearchSymbolChosen(string symbol)
        {
            Symbol = symbol;
        }
        public void ShowRecentSubscribedSymbols()
        {
            // Shows the symbols this window has subscribed to, most recent first, in place of
            // search results.
            MruList = _recentSubscribedSymbolsList;
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            bindedList.ListChanged -= BindedList_ListChanged;
            UnSubscribeForLinked();
            UnSubscribeFromProvider();
        }

        #region MarketData
        public void FetchData(string symbol)
        {
            // Drops the quote and trade feeds for a previously subscribed symbol that differs from
            // the current one; asking again for the already subscribed symbol does nothing.
            if(!string.IsNullOrWhiteSpace(_symbolSubscribed) && Symbol != _symbolSubscribed)
            {
                Helper.UnSubscribeTimeAndSalesFromProvider<IObservableList<TradeAndSalesData>>(_symbolSubscribed, StaticData.Instance.MarketDataAggrementsAccepted);
                Helper.UnSubscribeL1QuoteDataFromProvider(_symbolSubscribed, StaticData.Instance.MarketDataAggrementsAccepted);
            }
            else if (!string.IsNullOrEmpty(Symbol)  && _symbolSubscribed == Symbol)
            {
                return;
            }

            // Passes true so that an empty symbol produces an error message.
            LoadData(symbol , true);
        }

        public void LoadData(string symbol, bool ShowErrorMsg = false)
        {
            // "#00FFFFFF" is the value ChangeColor treats as unlinked, so only a real link colour
            // publishes the new symbol to the linked windows.
            if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
            {
                dynamic state = new ExpandoObject();
                state.Symbol = symbol;
                LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, state);
            }
            // Compares the old Symbol with the requested one; when SetState or the linked handler
            // has already set Symbol to the new value, this step is skipped.
            if (!string.IsNullOrWhiteSpace(Symbol) && Symbol != symbol)
            {
                Helper.UnSubscribeTimeAndSalesFromProvider<IObservableList<TradeAndSalesData>>(Symbol, StaticData.Instance.MarketDataAggrementsAccepted);
                Helper.UnSubscribeL1QuoteDataFromProvider(Symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            }
            _symbolSubscribed = Symbol = symbol;

            _logger.Info("{Class} : {Method}, Loading data in TnS window for symbol: {Symbol}.", nameof(TnSViewModel), nameof(LoadData), symbol);
            // If symbol is not available in the recent subscribed symbols MRU list, add it
            if (!string.IsNullOrEmpty(symbol) && _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == symbol) == null)
            {
                _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail { SymbolTitle = symbol });
            }

            bindedList.Clear();
            TradeAndSaleList.Clear();
            // Clearing bindedList raises a reset that also empties TradeAndSaleList, and the grid
            // is then given a fresh RealTimeSource over the emptied list.
            Data = new RealTimeSource()
            {
                DataSource = TradeAndSaleList
            };

            if (subscription != null) subscription.Dispose();

            // The message is informational; loading continues with the empty symbol.
            if (ShowErrorMsg && string.IsNullOrEmpty(symbol)) MessageBox.ShowMessage($"Symbol Not Provided!\r",
                       "Error", MessageButton.OK, MessageIcon.Error);

            // The quote is fetched before the trade subscription, so DTOs built from the new
            // trades pair with the new symbol's quote.
            QuoteData = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            // In DynamicData, 25 is Bind's reset threshold, not a row limit: a batch larger than
            // 25 changes arrives as a single Reset, which BindedList_ListChanged handles by
            // rebuilding the list.
            subscription = Helper.GetTimeAndSalesDataFromProvider<IObservableList<TradeAndSalesData>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted).Connect().Sort(SortExpressionComparer<TradeAndSalesData>.Descending(x => x.DisplayTradeTime)).ObserveOnDispatcher().Bind(bindedList, 25).Subscribe();

        }

		public void UnSubscribeFromProvider()
		{
            // Unsubscribes the feeds for Symbol but leaves Symbol itself set; callers that need it
            // cleared, such as the LevelII hide branch, do so themselves.
            if (!string.IsNullOrEmpty(Symbol))
            {
				Helper.UnSubscribeTimeAndSalesFromProvider<IObservableList<TradeAndSalesData>>(Symbol, StaticData.Instance.MarketDataAggrementsAccepted);
				Helper.UnSubscribeL1QuoteDataFromProvider(Symbol, StaticData.Instance.MarketDataAggrementsAccepted);
			}
            if (subscription != null)
                subscription.Dispose();
        }
        #endregion
        #region ISupportParentViewModel

        public virtual object ParentViewModel { get; set; }

        public InputBindingCollection DefaultInputBindings { get; set; }

        public void Onload()
        {
        }

        /// <summary>
        /// The POCO framework calls this after ParentViewModel changes. Under a LevelII parent,
        /// global shortcuts are turned off, parent notifications drive loading, and the parent's
        /// state holder registers this view model.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null)
            {
                if (ParentViewModel is LevelIIViewModel)
                {
                    IsLoadGlobalShortcuts = false;
                }
                if (ParentViewModel is INotifyPropertyChanged notify)
                {
                    notify.PropertyChanged += NotifyProperty_PropertyChanged;
                }
                if (ParentViewModel is IStateInfoHolder sHolder)
                {
                    sHolder.RegisterState(this);
                }
            }
        }

        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A TnSWindowViewModel parent forwards the colour picker's event through ColorArgs,
            // which re-links this view.
            if (e.PropertyName == nameof(TnSWindowViewModel.ColorArgs) && ParentViewModel != null)
            {
                if (ParentViewModel is TnSWindowViewModel tnsVM)
                    ChangeColor(tnsVM.ColorArgs);
            }
            if (e.PropertyName==nameof(LevelIIViewModel.ShowLinkedTnsView) || e.PropertyName==nameof(LevelIIViewModel.TnSSymbol))
            {
                if(ParentViewModel!=null)
                {
                    if(ParentViewModel is LevelIIViewModel levelII_VM)
                    {
                        IsLevelII = Visibility.Collapsed;
                        // Showing the linked view loads the parent's TnSSymbol without an error
                        // prompt; hiding it drops the link and feeds and clears Symbol.
                        if (levelII_VM.ShowLinkedTnsView == Visibility.Visible)
                        {
                            LoadData(levelII_VM.TnSSymbol, false);
                        }
                        else
                        {
                            UnSubscribeForLinked();
                            UnSubscribeFromProvider();
                            Symbol = "";
                        }
                    }
                }
            }
        }

        #endregion

        private void SubscribeForLinked(string color)
        {
            // Throttle emits only the last update after 500 ms without updates, and
            // DistinctUntilChanged then drops a repeat of the previous emitted value.
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Subscribe(updates =>
                {
                    // Empty updates and the "Default" symbol are ignored. The missing-key fallback
                    // "" is not "Default", but the second lookup returns null in that case.
                    if (updates != null && updates.GetValueOrDefault<string>("Symbol", "") != "Default")
                    {
                        var newSymbol = updates.GetValueOrDefault<string>("Symbol");
                        if (Symbol == newSymbol)
                            return;
                        UnSubscribeFromProvider();
                        Symbol = newSymbol;
                        LoadData(Symbol);
                    }
                });
        }

        private void UnSubscribeForLinked()
        {
            // With no colour ever chosen there is no link to release.
            if (string.IsNullOrEmpty(selectedColor))
                return;

            linkedWindowSubscription?.Dispose();

            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(selectedColor);
            _logger.Info("{Class} : {Method}, Un-Link TnS window with color code {selectedColor}.", nameof(TnSViewModel), nameof(UnSubscribeForLinked), selectedColor);
        }

        public void ChangeColor(RoutedEventArgs args)
        {
            var source = args.Source as PopupColorEdit;

            // Choosing the unlinked value releases any current link and stores the value, so
            // LoadData no longer publishes.
            if (source.Text == "#00FFFFFF")
            {
                UnSubscribeForLinked();
                selectedColor = source.Text;

                return;
            }

            // Switching colours releases the old channel before the new one is subscribed.
            if (source.Text != selectedColor)
                UnSubscribeForLinked();

            selectedColor = source.Text;

            // Called with the current Symbol before this view subscribes to the colour's channel.
            LinkedWindowManager.Instance.CheckLinkSubscribeWindowConditions(selectedColor, Symbol);

            SubscribeForLinked(source.Text);
            _logger.Info("{Class} : {Method}, Link TnS window with color code {Source}.", nameof(TnSViewModel), nameof(UnSubscribeForLinked), source.Text);
        }
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            // Only the symbol is saved; the link colour is not part of this view model's state.
            state.Symbol = Symbol;
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            // A missing entry yields "", and LoadData is then called without the error prompt, so
            // no message is shown. Symbol is set before LoadData, so the comparison inside
            // LoadData finds no earlier symbol to unsubscribe.
            Symbol = state.GetValueOrDefault<string>("Symbol", "");
            LoadData(Symbol);
            base.SetState(state);
        }
    }
}
