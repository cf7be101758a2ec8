/*
 * Backs an editable market watch grid in which each row holds a symbol whose level-one quote is
 * subscribed through Helper when the row is committed and unsubscribed when the row is deleted,
 * its symbol cell is validated, or the window closes. Grid events such as validation, double-click
 * and key presses are routed to the public methods, and a double-click dispatches the command
 * named in the market watch settings through ActionManager. Symbol search runs at most one lookup
 * at a time and repeats with the newest hint if typing outpaced it. GetState and SetState persist
 * the symbol list and re-subscribe it on load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Client.Communication;
using Client.Global.Extensions;
using Client.LibBO.DTOs;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using NLog;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress builds a runtime proxy for POCO view models, which adds change notification to
    /// the virtual properties and calls OnParentViewModelChanged when ParentViewModel is set; this
    /// is why the constructor is protected.
    /// </summary>
    [POCOViewModel]
    public class MktWatchViewModel : StateAwareViewModel, IDefaultInputBinding, ISupportParentViewModel
    {
        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");
        #region Private members
        
        // Map of subscribed symbols and their quote-data
        private Dictionary<string, Client.MktLibBO.BusinessObjects.SymbolData> symbolDatas =
            new Dictionary<string, Client.MktLibBO.BusinessObjects.SymbolData>();

        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        /// <summary>
        /// _lastSymbolHint is the newest trimmed hint asked for, _symbolSearching is the hint of
        /// the running lookup, and _isSearchInprogress keeps a second lookup from starting while
        /// one runs.
        /// </summary>
        string _lastSymbolHint = "";
        string _symbolSearching = "";
        bool _isSearchInprogress = false;

        /// <summary>
        /// Symbols that returned a quote, newest first and unique by SymbolTitle; entries are only
        /// ever inserted, at the front.
        /// </summary>
        readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new List<SymbolLookupDetail>();
        #endregion

        #region Public properties

        public virtual ObservableCollection<Data.L1Quote> Data { get; set; }
        public virtual ObservableCollection<Data.L1Quote> SelectedSymbols { get; set; }
        /// <summary>
        /// Read by AddNew and CommitChanges; a negative value blocks AddNew and makes CommitChanges
        /// also move to the previous cell.
        /// </summary>
        public virtual int FocusedIndex { get; set; }
        public virtual List<SymbolLookupDetail> MruList { get; set; } = new List<SymbolLookupDetail>();
        public virtual Client.UI.Settings.MarketWatchSettings mws { get; set; }
        public virtual FlyoutViewModel FlyoutDataContext { get; set; }
        public virtual System.Windows.FrameworkElement SelectedRowAskColumnCell { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual InputBindingCollection DefaultInputBindings { get; set; }
        public virtual int ConnectionState { get; set; }
        #endregion

        #region Private methods

        protected MktWatchViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Market Watch window.", nameof(MktWatchViewModel),
                nameof(MktWatchViewModel));
            Name = nameof(MktWatchViewModel);

            var l1Provider = Helper.GetL1Provider();
            // ObserveOnDispatcher applies connection state changes on the UI thread; the
            // subscription is kept so Closing can dispose it.
            connectionStateSubscription = ((IStreamableDataProvider<ExpandoObject>)l1Provider).ConnectionState.ObserveOnDispatcher()
                .Subscribe(x => { ConnectionState = (int)x; });
            // Get the settings from the predefined settings..
            mws = Managers.Settings.Instance.MktWatchSettings;
            Data = new ObservableCollection<Client.UI.Data.L1Quote>();
            SelectedSymbols = new ObservableCollection<Client.UI.Data.L1Quote>();
            // mws must be assigned first because the flyout is built from its
            // FlyoutControlSettings.
            FlyoutDataContext = new FlyoutViewModel(mws.FlyoutControlSettings);
            _logger.Info("{Class} : {Method}, Loading Market Watch window Finished.", nameof(MktWatchViewModel),
                nameof(MktWatchViewModel));
        }

        /// <summary>
        /// Blank hints are ignored. Example: typing "A" starts a lookup for "A"; typing "AB" before
        /// it ends only records "AB"; when "A" finishes, the second continuation sees the hints
        /// differ and calls SearchSymbol("AB").
        /// </summary>
        public void SearchSymbol(string symbolHint)
        {
            if (symbolHint == null || symbolHint.Trim() == "")
                return;

            _lastSymbolHint = symbolHint.Trim();
            if (!_isSearchInprogress)
            {
                _isSearchInprogress = true;
                _symbolSearching = _lastSymbolHint;
                _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching).ContinueWith(tsk =>
                {
                    // A faulted lookup leaves MruList as it was; the flag is always cleared, so
                    // later searches can start.
                    if (tsk.IsCompletedSuccessfully)
                        MruList = tsk.Result;
                    _isSearchInprogress = false;
                }).ContinueWith(tsk =>
                {
                    // Runs after the flag has been cleared, so the recursive call can start a new
                    // lookup.
                    if (_lastSymbolHint != _symbolSearching)
                        SearchSymbol(_lastSymbolHint);
                });
            }
        }

        public void ShowRecentSubscribedSymbols()
        {
            // MruList then refers to the same list object, so symbols that RegisterSymbol adds
            // later also appear in it.
            MruList = _recentSubscribedSymbolsList;
        }
        public void Onload(object _window)
        {
        }

        /// <summary>
        /// Once the grid commits a row, its symbol is subscribed and the returned quote is stored
        /// on the row; Quote becomes null when the provider returns no data.
        /// </summary>
        public void RowUpdated(RowEventArgs e)
        {
            _logger.Debug("{Class} : {Method}, [MKTWatch] RowUpdate.", nameof(MktWatchViewModel), nameof(RowUpdated));
            var symbol = (e.Row as Client.UI.Data.L1Quote)?.Symbol;
            if (!string.IsNullOrEmpty(symbol))
                (e.Row as Client.UI.Data.L1Quote).Quote = RegisterSymbol((e.Row as Client.UI.Data.L1Quote).Symbol);

            _logger.Info("{Class} : {Method}, Resgistered Symbol : {symbol}.", nameof(MktWatchViewModel),
                nameof(RowUpdated), symbol);
        }

        /// <summary>
        /// A row with an empty symbol and a non-negative handle is removed from Data instead of
        /// being rejected; with a negative handle it is marked invalid so the grid keeps it in edit
        /// mode, and InvalidRowException then suppresses the error for that same case.
        /// </summary>
        public void ValidateRow(GridRowValidationEventArgs e)
        {
            _logger.Debug("{Class} : {Method}, [MKTWatch] Entering ValidateRow.", nameof(MktWatchViewModel),
                nameof(ValidateRow));
            if (e.Row != null)
            {
                if (string.IsNullOrEmpty((e.Row as Client.UI.Data.L1Quote)?.Symbol))
                {
                    if (e.RowHandle >= 0)
                    {
                        Data.RemoveAt(e.RowHandle);
                        e.Handled = true;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.Handled = false;
                    }
                }
            }

            _logger.Debug("{Class} : {Method}, [MKTWatch] Exiting ValidateRow.", nameof(MktWatchViewModel),
                nameof(ValidateRow));
        }

        /// <summary>
        /// Registers this view model with the parent for state saving, but only when the parent
        /// implements IStateInfoHolder.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null)
            {
                var holder = ParentViewModel as IStateInfoHolder;
                if (holder != null)
                    holder.RegisterState(this);
            }
        }

        public void InvalidRowException(InvalidRowExceptionEventArgs e)
        {
            _logger.Debug("{Class} : {Method}, [MKTWatch] Entering InvalidRowException.", nameof(MktWatchViewModel),
                nameof(InvalidRowException));
            // Matches the negative-handle branch of ValidateRow, so an empty new row is rejected
            // without showing an error.
            if (e.Row != null && string.IsNullOrEmpty((e.Row as Client.UI.Data.L1Quote).Symbol) && e.RowHandle < 0)
                e.ExceptionMode = ExceptionMode.Ignore;

            _logger.Debug("{Class} : {Method}, [MKTWatch] Exiting InvalidRowException.", nameof(MktWatchViewModel),
                nameof(InvalidRowException));
        }
        #endregion

        #region Action methods
        public void DeleteKey()
        {
            _logger.Debug("{Class} : {Method}, [MKTWatch] Entering DeleteKey.", nameof(MktWatchViewModel),
                nameof(DeleteKey));
            // Iterates a copy, so the loop is unaffected if removing rows changes SelectedSymbols;
            // each row is unsubscribed before it leaves Data.
            var rows = new List<L1Quote>(SelectedSymbols);
            foreach (var row in rows)
            {
                UnregisterSymbol(row.Symbol);
                Data.Remove(row);
            }

            _logger.Info("{Class} : {Method}, Removed Symbol : {@SelectedSymbols}.", nameof(MktWatchViewModel),
                nameof(DeleteKey), SelectedSymbols);
            _logger.Debug("{Class} : {Method}, [MKTWatch] Exiting DeleteKey.", nameof(MktWatchViewModel),
                nameof(DeleteKey));
        }

        public void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                DeleteKey();
        }

        private void UnregisterSymbol(string symbol)
        {
            // Rows with an empty symbol were never subscribed, so there is nothing to release.
            if (!string.IsNullOrEmpty(symbol))
                Helper.UnSubscribeL1QuoteDataFromProvider(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
        }

        public void MoveUp()
        {
            // A single selected blank row, such as one that is still being entered, is not moved.
            if (SelectedSymbols.Count == 1 && string.IsNullOrEmpty(SelectedSymbols[0].Symbol))
                return;

            _logger.Info("{Class} : {Method}, Moving Symbol Up : {@SelectedSymbols}.", nameof(MktWatchViewModel),
                nameof(MoveUp), SelectedSymbols);
            // Rows move in selection order. Example: Data [A,B,C] with [B,C] selected: B moves to
            // 0, giving [B,A,C], then C moves from 2 to 1, giving [B,C,A]; a row already at index
            // 0 stays put.
            var rows = new List<L1Quote>(SelectedSymbols);
            foreach (var row in rows)
            {
                var index = Data.IndexOf(row);
                if (index != 0)
                    Data.Move(index, index - 1);
            }
        }

        public void MoveDown()
        {
            if (SelectedSymbols.Count == 1 && string.IsNullOrEmpty(SelectedSymbols[0].Symbol))
                return;

            _logger.Info("{Class} : {Method}, Moving Symbol Down : {@SelectedSymbols}.", nameof(MktWatchViewModel),
                nameof(MoveDown), SelectedSymbols);
            var rows = new List<L1Quote>(SelectedSymbols);
            // Reversed so the lower rows move first. Example: Data [A,B,C] with [A,B] selected: B
            // moves to 2, giving [A,C,B], then A moves to 1, giving [C,A,B].
            rows.Reverse();
            foreach (var row in rows)
            {
                var index = Data.IndexOf(row);
                if (index != (Data.Count - 1))
                    Data.Move(index, index + 1);
            }
        }

        public void AddNew()
        {
            _logger.Info("{Class} : {Method}, Added new Row.", nameof(MktWatchViewModel), nameof(AddNew));
            // At most one blank row may exist at a time; the log entry is written even when this
            // returns.
            if (FocusedIndex < 0 || Data.Any(x => string.IsNullOrEmpty(x.Symbol)))
                return;

            var item = new Client.UI.Data.L1Quote();
            // Placement: an empty list gets the row at 0; a FocusedIndex past the end is clamped
            // to Count and the row is appended; otherwise the row goes just below the focused row.
            // Example: Count 3 and FocusedIndex 1 insert at 2 and leave FocusedIndex at 2.
            if (FocusedIndex == 0 && Data.Count == 0)
                Data.Insert(FocusedIndex, item);
            else if (FocusedIndex >= Data.Count)
            {
                FocusedIndex = Data.Count;
                Data.Insert(FocusedIndex, item);
            }
            else
                Data.Insert(FocusedIndex + 1, item);

            // The new row becomes the only selection, so DeleteKey and the move methods act on it.
            SelectedSymbols.Clear();
            SelectedSymbols.Add(item);
            FocusedIndex = FocusedIndex + 1;
        }
        #endregion

        /// <summary>
        /// Returns the provider's quote for the symbol and records the symbol in the recent list
        /// only on success. Example: with the list [MSFT], registering IBM gives [IBM, MSFT];
        /// registering MSFT again leaves the order unchanged.
        /// </summary>
        private Client.MktLibBO.BusinessObjects.L1QuoteData RegisterSymbol(string symbol)
        {
            var l1Quote =
                Helper.GetL1QuoteDataFromProvider<Client.MktLibBO.BusinessObjects.L1QuoteData>(symbol,
                    StaticData.Instance.MarketDataAggrementsAccepted);

            // A null quote leaves the recent list untouched.
            if (l1Quote == null)
                return null;

            if (!string.IsNullOrEmpty(symbol) && _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == symbol) == null)
                _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail { SymbolTitle = symbol });

            return l1Quote;
        }

        #region Action for cell and row double click

        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left || e.HitInfo.RowHandle < 0 || e.HitInfo.RowHandle >= Data.Count) // this event is also raised if  we click on header. 
                return;
            // A blank row, for example one still being entered, triggers no action.
            if ((e.Source.DataControl.GetRow(e.HitInfo.RowHandle) as Client.UI.Data.L1Quote) != null && string.IsNullOrEmpty((e.Source.DataControl.GetRow(e.HitInfo.RowHandle) as Client.UI.Data.L1Quote).Symbol))
                return;

            _logger.Info("{Class} : {Method}, Double click on row.", nameof(MktWatchViewModel),
                nameof(RowDoubleClick));
            // The settings value picks the action, and each action also needs its target window to
            // be allowed by PackageManager; if nothing matches, the double-click does nothing.
            if (mws.CommandForDblClick == "PopulateQOE" && PackageManager.Instance.CheckIsWindowAllowed("TicketWindow") &&
                PackageManager.Instance.WindowPermissionIsEnable("MktWatchWindow", "IsOrderCreationAllowed"))
            {
                // The action handler receives these arguments by position, so their order must be
                // kept.
                var arg = new CommandInfo
                {
                    Command = "PopulateQOE",
                    Args = new object[] { "Quote", e.Source.DataControl.GetRow(e.HitInfo.RowHandle), e.HitInfo.Column.Header as string, e.Source.GetCellElementByRowHandleAndColumn(e.HitInfo.RowHandle, e.HitInfo.Column), FlyoutDataContext, mws.IsConfirmationMessageboxAllowed, WindowSourceType.EquityMarketWatch },
                };
                _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(MktWatchViewModel),
                    nameof(RowDoubleClick), arg.Command);
                ActionManager.Instance.PerformAction(arg);
            }
            else if (mws.CommandForDblClick == "PopulateL2" && PackageManager.Instance.CheckIsWindowAllowed("LevelIIWindow"))
            {
                // Passes the row and the clicked column header to the level II window.
                var arg = new CommandInfo
                {
                    Command = "PopulateL2",
                    Args = new object[] { "Quote", e.Source.DataControl.GetRow(e.HitInfo.RowHandle), e.HitInfo.Column.Header as string },
                };
                _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(MktWatchViewModel),
                    nameof(RowDoubleClick), arg.Command);
                ActionManager.Instance.PerformAction(arg);
            }
            else if (mws.CommandForDblClick == "PopulateChart" && PackageManager.Instance.CheckIsWindowAllowed("ChartWindow"))
            {
                // The chart receives only the symbol of the clicked row.
                var arg = new CommandInfo
                {
                    Command = "PopulateChart",
                    Args = new object[] { ((Client.UI.Data.L1Quote)e.Source.DataControl.GetRow(e.HitInfo.RowHandle)).Symbol },
                };
                _logger.Info("{Class} : {Method}, Double Click Action: {Command}.", nameof(MktWatchViewModel),
                    nameof(RowDoubleClick), arg.Command);
                ActionManager.Instance.PerformAction(arg);
            }
        }

        public void SymbolValidate(GridCellValidationEventArgs e)
        {
            _logger.Debug("{Class} : {Method}, [MKTWatch] Entering SymbolValidate.", nameof(MktWatchViewModel),
                nameof(RowDoubleClick));
            // Unsubscribes the symbol in CellValue; RowUpdated subscribes the row's symbol again
            // once the row is committed.
            if (!string.IsNullOrEmpty(e.CellValue as string))
                UnregisterSymbol(e.CellValue as string);

            _logger.Debug("{Class} : {Method}, [MKTWatch] Exiting SymbolValidate.", nameof(MktWatchViewModel),
                nameof(RowDoubleClick));
        }
        #endregion

        private IDisposable connectionStateSubscription;
        /// <summary>
        /// Releases every row's quote subscription, then stops the connection state updates.
        /// </summary>
        public void Closing()
        {
            foreach (var row in Data)
            {
                UnregisterSymbol(row.Symbol);
            }
            connectionStateSubscription?.Dispose();
        }
        #region Save and Load State

        /// <summary>
        /// Saves only non-empty symbols, in grid order, under "Symbol" together with the base
        /// state.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic value = base.GetState();
            var _symbol = new List<object>();
            foreach (var _item in Data)
            {
                if (!string.IsNullOrEmpty(_item.Symbol))
                    _symbol.Add(_item.Symbol);
            }
            value.Symbol = _symbol;
            return value;
        }

        public override void SetState(ExpandoObject state)
        {
            // A missing "Symbol" entry gives an empty list; loaded rows are appended to whatever
            // Data already holds.
            var symbols = state.GetValueOrDefault<List<object>>("Symbol", new List<object>());
            foreach (var _item in symbols)
            {
                var quote = new Client.UI.Data.L1Quote();
                // Each symbol is subscribed as it loads, so restored rows get quotes without
                // passing through RowUpdated; Quote may be null.
                quote.Quote = RegisterSymbol(_item.ToString());
                quote.Symbol = _item.ToString();
                Data.Add(quote);
            }

            base.SetState(state);
        }

        #endregion

        public void CommitChanges(TableViewCommands tableViewCommands)
        {
            // Both branches end editing of the focused row; a negative FocusedIndex also moves
            // focus to the previous cell.
            if (FocusedIndex >= 0)
                tableViewCommands.EndEditFocusedRow.Execute(null);
            else
            {
                tableViewCommands.EndEditFocusedRow.Execute(null);
                tableViewCommands.MovePrevCell.Execute(null);
            }
        }


    }
}
