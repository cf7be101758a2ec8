/*
 * Shows a live, ranked list of quotes for the category and market selected on a parent
 * RankingWindowViewModel. Once the parent is assigned, changes to either of those properties
 * re-request data. Each request releases the previous provider subscription and empties the list,
 * then subscribes to a keyed cache whose keys are 1-based ranks that map directly to positions in
 * Data; changes are applied on the dispatcher thread. Row double-clicks send one of three
 * commands, chosen by the market watch settings, and dispatcher shutdown releases the last
 * subscription.
 */
using System.Collections.ObjectModel;
using Client.UI.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DynamicData;
using NLog;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Client.UI.Managers;
using Client.Providers.Utilities;
using Client.MktLibBO.BusinessObjects;
using Client.Global.Extensions;
using System.Windows.Threading;
using Client.UI.Settings;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class RankingViewModel : ISupportParentViewModel, Interfaces.IDefaultInputBinding
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual ObservableCollection<L1Quote> Data { get; set; }
        public virtual ObservableCollection<L1Quote> SelectedSymbols { get; set; }
        public virtual int FocusedIndex { get; set; }
        /// <summary>
        /// Market watch settings supply the flyout settings, the double-click command name and the
        /// confirmation flag passed with the flyout command.
        /// </summary>
        public virtual MarketWatchSettings mws { get; set; }

        public RankingViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Ranking Window.", nameof(RankingViewModel), nameof(RankingViewModel));
            mws = Managers.Settings.Instance.MktWatchSettings;
            Data = new ObservableCollection<L1Quote>();
            SelectedSymbols = new ObservableCollection<L1Quote>();
            FlyoutDataContext = new FlyoutViewModel(mws.FlyoutControlSettings);
            // Dispatcher shutdown is the point where this class releases its last ranking
            // subscription.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
        }
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual FlyoutViewModel FlyoutDataContext { get; set; }
        public InputBindingCollection DefaultInputBindings { get; set; }
        public void Onload()
        {
            _logger.Info("{Class} : {Method}, Loading Global hotkeys for Ranking Window.", nameof(RankingViewModel), nameof(Onload));
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }


        /// <summary>
        /// Stays null until the first successful request; UnRegister uses it to decide whether
        /// anything needs releasing.
        /// </summary>
        private IDisposable subscription;
        /// <summary>
        /// The category and market of the current subscription, kept so the provider is
        /// unsubscribed with the same pair it was subscribed with.
        /// </summary>
        private string prevCategory;
        private string prevMarket;
        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            _logger.Info("{Class} : {Method}, Closing Ranking Window.", nameof(RankingViewModel), nameof(CurrentDispatcher_ShutdownStarted));

            UnRegister(prevCategory, prevMarket);
        }
        public void OnParentViewModelChanged()
        {
            // The parent's changes are matched by property name, and the immediate RequestData
            // loads the selection the parent already holds.
            if (ParentViewModel is INotifyPropertyChanged vm)
            {
                vm.PropertyChanged += (s, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case "RankingCategory":
                            OnRankingCategoryChanged();
                            break;

                        case "RankingMarket":
                            OnRankingMarketChanged();
                            break;
                    }
                };
                RequestData();
            }
        }
        public void OnRankingCategoryChanged()
        {
            RequestData();
        }
        public void OnRankingMarketChanged()
        {
            RequestData();
        }
        public void RequestData()
        {
            _logger.Info("{Class} : {Method}, Requesting data for Ranking Window.", nameof(RankingViewModel), nameof(RequestData));

            // Only a RankingWindowViewModel parent is used; any other parent leaves the list
            // untouched.
            var vm = ParentViewModel as RankingWindowViewModel;
            if (vm != null)
            {
                // With either selection missing, the current subscription and rows are kept.
                if (vm.RankingCategory == null || vm.RankingMarket == null)
                {
                    return;
                }
                // The "Value" entry of each selection is the key sent to the provider, while the
                // parent uses "Name" for its title.
                var category = vm.RankingCategory.GetValueOrDefault<string>("Value") as string;
                var market = vm.RankingMarket.GetValueOrDefault<string>("Value") as string;

                // Releasing first also clears Data, which the rank-based inserts below depend on,
                // since they assume an empty list.
                UnRegister(prevCategory, prevMarket);

                // ObserveOnDispatcher moves the changes onto the dispatcher thread, where the
                // bound collection may be changed.
                subscription = Helper.GetRankingDataFromProvider<IObservableCache<L1QuoteData, int>>(category, market, StaticData.Instance.MarketDataAggrementsAccepted).Connect()
                    .ObserveOnDispatcher()
                    .Subscribe(changes =>
                    {
                        foreach (var change in changes)
                        {
                            var symbol = change.Current.Symbol;
                            // Removes the last dot and everything after it, so "ABC.X" shows as
                            // "ABC". A symbol with no dot is kept as it is.
                            var dotIndex = symbol.LastIndexOf('.');
                            if (dotIndex >= 0)
                                symbol = symbol.Substring(0, dotIndex);
                            switch (change.Reason)
                            {
                                case ChangeReason.Add:
                                    // Rank 1 goes to index 0; adds for keys 1, 2 and 3 fill
                                    // indices 0, 1 and 2. Insert needs the index to be no larger
                                    // than Count.
                                    Data.Insert(change.Key - 1, new L1Quote { Symbol = symbol, Quote = change.Current });
                                    break;
                                case ChangeReason.Remove:
                                    // Removing key 3 removes index 2, and the rows below shift up
                                    // by one.
                                    Data.RemoveAt(change.Key - 1);
                                    break;
                                case ChangeReason.Update:
                                    // The row is replaced by a new L1Quote rather than changed in
                                    // place, so the collection reports a replacement.
                                    Data[change.Key - 1] = new L1Quote { Symbol = symbol, Quote = change.Current };
                                    break;
                                // Moves and refreshes are ignored; row positions come only from
                                // the keys of adds, removes and updates.
                                case ChangeReason.Moved:
                                case ChangeReason.Refresh:
                                default:
                                    break;
                            }
                        }
                    });
                // Saved only after the new subscription exists, so the next request or shutdown
                // releases this pair.
                prevCategory = category;
                prevMarket = market;
            }
        }
        private void UnRegister(string category, string market)
        {
            if (subscription != null)
            {
                subscription?.Dispose();
                Data.Clear();
                Helper.UnSubscribeRankingDataFromProvider(category, market);
            }
        }
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            // Only left-button double-clicks on an existing data row act; negative row handles and
            // handles past the list are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left
                && e.HitInfo.RowHandle >= 0 && e.HitInfo.RowHandle < Data.Count)
            {
                _logger.Info("{Class} : {Method}, Double click on row.", nameof(RankingViewModel), nameof(RowDoubleClick));

                // The configured command name picks the action; any other value makes the
                // double-click do nothing.
                if (mws.CommandForDblClick == "PopulateFlyoutQOE")
                {
                    // Passes the source tag, the focused row, the column header text, the clicked
                    // cell element, the flyout view model and the confirmation flag, in that
                    // order.
                    var command = new CommandInfo
                    {
                        Command = "PopulateFlyoutQOE",
                        Args = new object[] { "Quote", e.Source.FocusedRow,
                                                e.HitInfo.Column.Header as string,
                                                e.Source.GetCellElementByRowHandleAndColumn(e.HitInfo.RowHandle, (ColumnBase)e.HitInfo.Column),
                                                FlyoutDataContext, mws.IsConfirmationMessageboxAllowed}
                    };
                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(RankingViewModel), nameof(RowDoubleClick), command.Command);
                    ActionManager.Instance.PerformAction(command);
                }
                else if (mws.CommandForDblClick == "PopulateL2")
                {
                    var command = new CommandInfo
                    {
                        Command = "PopulateL2",
                        Args = new object[] { "Quote", e.Source.FocusedRow,
                                                e.HitInfo.Column.Header as string }
                    };
                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(RankingViewModel), nameof(RowDoubleClick), command.Command);
                    ActionManager.Instance.PerformAction(command);
                }
                else if (mws.CommandForDblClick == "PopulateChart")
                {
                    // Only the symbol is passed, already stripped of its dot suffix.
                    var command = new CommandInfo
                    {
                        Command = "PopulateChart",
                        Args = new object[] { ((L1Quote)e.Source.FocusedRow).Symbol }
                    };
                    _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(RankingViewModel), nameof(RowDoubleClick), command.Command);
                    ActionManager.Instance.PerformAction(command);
                }
            }
        }
    }
}
