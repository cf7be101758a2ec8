/*
 * Drives a stock locate window: the user fills an order-entry message (OEMessage), and the class
 * sends quote and locate requests from it. It also mirrors two streamed server caches into the
 * Data and SummaryData grids. Under the DevExpress POCO convention, the constructor's assignments
 * to LocateParameter and LocateDetailsParameter call the matching On...Changed methods, which open
 * those streams; dispatcher shutdown disposes them. RequestQuote and RequestLocate set message
 * fields and then go through SendRequest, which validates and forwards the order. A symbol search
 * and a recently quoted list feed MruList, and the TimeZone setting feeds TransactTimeExpression.
 */
#region

using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO.DTOs;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Settings;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;

using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;

using NLog;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Threading;

#endregion

namespace Client.UI.ViewModels
{
    using Settings = Client.UI.Managers.Settings;

    [POCOViewModel]
    public class StockLocateViewModel : StateAwareViewModel, ISupportParentViewModel
    {
        #region Instance(s)

        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();

        #endregion

        #region Variable(s)

        private IDisposable connectionStateSubscription;
        /// <summary>
        /// _lastSymbolHint is the newest hint typed and _symbolSearching the one whose lookup is
        /// running; SearchSymbol compares them to decide whether to search again.
        /// </summary>
        private string _lastSymbolHint = "";
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        private bool _isSearchInprogress;
        private IDisposable gridDataSubscription;
        private IDisposable gridSummaryDataSubscription;
        /// <summary>
        /// Holds symbols quoted through RequestQuote, newest first; ShowRecentSubscribedSymbols
        /// hands this same list to MruList.
        /// </summary>
        private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = new List<SymbolLookupDetail>();
        private string _symbolSearching = "";

        #endregion

        #region Initializer(s)

        public StockLocateViewModel()
        {
            // The handler is tied to the dispatcher of the constructing thread, whose shutdown
            // disposes the stream subscriptions opened below.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            OEMessage = new BindableOEMessage();
            LocateSettings = Settings.Instance.LocateSettings;
            GeneralSettings = Settings.Instance.GeneralSettings;
            IsLocateAllowed = PackageManager.Instance.WindowPermissionIsEnable("StockLocateWindow", "IsLocateAllowed");
            // This must follow the OEMessage and LocateSettings assignments, because ClearFields
            // writes into OEMessage and reads the default quantity and time in force from
            // LocateSettings.
            ClearFields();
            // Assigning these POCO properties triggers OnLocateParameterChanged and
            // OnLocateDetailsParameterChanged, which subscribe the grids to their streams.
            LocateParameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Locates, false);
            LocateDetailsParameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.LocateSummary, false);
            GeneralSettings.PropertyChanged += GeneralSettings_PropertyChanged;
            // Computes the expression once now; later TimeZone changes arrive through
            // GeneralSettings_PropertyChanged.
            UpdateTransactTimeExpression();
        }

        #endregion

        #region Properties

        /// <summary>Oe Message(use for sending request)</summary>
        public virtual BindableOEMessage OEMessage { get; set; }

        public virtual string FilterString { get; set; }

        public virtual ObservableCollection<LocateDetails> Data { get; set; } = new ObservableCollection<LocateDetails>();
        public virtual ObservableCollection<LocateSummary> SummaryData { get; set; } = new ObservableCollection<LocateSummary>();

        public virtual bool IsLocateAllowed { get; set; } = true;

        public virtual bool IsInQOE { get; set; }

        public virtual LocateSettings LocateSettings { get; set; }

        public virtual GeneralSettings GeneralSettings { get; set; }

        /// <summary>
        /// The DevExpress POCO-generated subclass overrides this null body to look the service up,
        /// preferring one registered on a parent view model.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox => null;

        public virtual int ConnectionState { get; set; }

        public virtual string TransactTimeExpression { get; set; }

        public virtual object cmbAccountSelected { get; set; }

        public virtual IList<SymbolLookupDetail> MruList { get; set; }

        #endregion

        #region Method(s)

        /// <summary>
        /// Coalesces rapid searches so at most one lookup runs at a time. Example: a lookup for "A"
        /// is running while the user types "AB" and then "ABC". Those calls only update
        /// _lastSymbolHint, and when "A" finishes, the second continuation sees that "ABC" differs
        /// from "A" and starts one search for "ABC". Blank or whitespace hints are ignored and
        /// leave the last hint unchanged.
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
                _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching).ContinueWith(tsk =>
                {
                    // This runs off the UI thread; a faulted lookup leaves MruList as it was.
                    if (tsk.IsCompletedSuccessfully)
                        MruList = tsk.Result;
                    _isSearchInprogress = false;
                }).ContinueWith(tsk =>
                {
                    // This runs after the first continuation has cleared the flag, so the
                    // recursive call can start a new lookup.
                    if (_lastSymbolHint != _symbolSearching)
                    {
                        SearchSymbol(_lastSymbolHint);
                    }
                });
            }
        }

        public void SearchSymbolChosen(string symbol)
        {
            OEMessage.Symbol = symbol;
        }

        public void ShowRecentSubscribedSymbols()
        {
            // Points MruList at the internal list itself rather than a copy.
            MruList = _recentSubscribedSymbolsList;
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            gridDataSubscription?.Dispose();
            gridSummaryDataSubscription?.Dispose();
            connectionStateSubscription?.Dispose();
            Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettings_PropertyChanged;
        }

        #endregion

        #region Locate

        public virtual QueryRequest LocateParameter { get; set; }

        public virtual QueryRequest LocateDetailsParameter { get; set; }

        protected virtual void OnLocateParameterChanged()
        {
            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(LocateParameter.Provider);
            connectionStateSubscription = provider.ConnectionState.ObserveOnDispatcher().Subscribe(x =>
            {
                ConnectionState = (int)x;
            });
            if (provider != null)
            {
                // Only Add and Remove changes are applied, so an item replaced under an existing
                // key is not reflected in Data. Changes are moved onto the dispatcher before they
                // touch Data, which the grid is bound to.
                gridDataSubscription = (provider.GetData<IObservableCache<LocateDetails, string>>(LocateParameter.QueryObject).Connect(null, true).WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove).ObserveOnDispatcher().Subscribe(updates =>
                {
                    foreach (var change in updates)
                    {
                        switch (change.Reason)
                        {
                            case ChangeReason.Add:
                                Data.Add(change.Current);
                                break;
                            case ChangeReason.Remove:
                                // The removed object is matched in Data by Equals.
                                Data.Remove(change.Current);
                                break;
                        }
                    }
                }));
            }
        }

        protected virtual void OnLocateDetailsParameterChanged()
        {
            var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(LocateDetailsParameter.Provider);
            provider.ConnectionState.ObserveOnDispatcher().Subscribe(x =>
            {
                ConnectionState = (int)x;
            });
            if (provider != null)
            {
                // Same pipeline as the Locates stream, feeding SummaryData from the LocateSummary
                // cache.
                gridSummaryDataSubscription = (provider.GetData<IObservableCache<LocateSummary, string>>(LocateDetailsParameter.QueryObject).Connect(null, true).WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove).ObserveOnDispatcher().Subscribe(updates =>
                {
                    foreach (var change in updates)
                    {
                        switch (change.Reason)
                        {
                            case ChangeReason.Add:
                                SummaryData.Add(change.Current);
                                break;
                            case ChangeReason.Remove:
                                SummaryData.Remove(change.Current);
                                break;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// SendRequest reports errors itself and returns nothing, so the recent list is updated
        /// even when validation or sending failed. Example: with [MSFT] in the list, quoting IBM
        /// gives [IBM, MSFT], while quoting MSFT again leaves the list and its order unchanged.
        /// SymbolTitle is matched with a case-sensitive ordinal comparison.
        /// </summary>
        public void RequestQuote()
        {
            OEMessage.Side = "5";
            OEMessage.MessageTag = 510;
            OEMessage.SubMessageTag = 82;
            SendRequest(false);
            if (!string.IsNullOrEmpty(OEMessage.Symbol) && _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == OEMessage.Symbol) == null)
            {
                _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail
                {
                    SymbolTitle = OEMessage.Symbol
                });
            }
        }

        /// <summary>
        /// ValidateQuoteFeildsAndFillData fills exeData from OEMessage; a null or empty return
        /// means the fields passed, and any other string is shown as the error. A valid order is
        /// wrapped with the booth's VtID as EndPointName and sent to the OrderExec provider, whose
        /// non-empty reply is also shown as an error. bLocate is passed through to the validator.
        /// </summary>
        private void SendRequest(bool bLocate)
        {
            IDictionary<string, object> exeData = new ExpandoObject();
            // This is null when the selected account is not an ExpandoObject, for example when
            // nothing is selected.
            OEMessage.ClientID = (cmbAccountSelected as ExpandoObject)?.GetValueOrDefault<string>("Name", null);
            var retVal = UIHelper.ValidateQuoteFeildsAndFillData(ref exeData, BindableOEMessage.properties, OEMessage, bLocate);
            if (string.IsNullOrEmpty(retVal))
            {
                dynamic consolidateExecData = new ExpandoObject();
                consolidateExecData.EndPointName = StaticData.Instance.CmbBoothList[OEMessage.BoothID]?.GetValueOrDefault("VtID", "");
                consolidateExecData.OrderData = exeData;
                var exceptionMessage = Helper.SendDatatoServiceProvider("OrderExec", consolidateExecData as ExpandoObject);
                if (!string.IsNullOrEmpty(exceptionMessage.ToString()))
                {
                    MessageBox.ShowMessage(exceptionMessage.ToString(), "Error", MessageButton.OK, MessageIcon.Error);
                }
            }
            else
            {
                MessageBox.ShowMessage(retVal, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Args must hold, in order, a LocateDetails, a bool saying whether to ask for
        /// confirmation, and the message box service to ask with. If any slot holds another type,
        /// the call does nothing.
        /// </summary>
        public void RequestLocate(CommandInfo commandInfo)
        {
            if (commandInfo.Args[0] is LocateDetails details)
            {
                if (commandInfo.Args[1] is bool confirmLocate)
                {
                    if (commandInfo.Args[2] is ICustomMessageBoxService msgService)
                    {
                        OEMessage.Side = "1";
                        OEMessage.MessageTag = 510;
                        OEMessage.SubMessageTag = 452;
                        OEMessage.Account = details.Account;
                        OEMessage.ClientID = string.IsNullOrEmpty(details.ClientID) ? StaticData.Instance.CmbAccounts[details.Account].GetValueOrDefault<string>("Name", null) : details.ClientID;
                        OEMessage.Symbol = details.Symbol;
                        OEMessage.QuoteReqID = details.QuoteReqID;
                        // Only these three time-in-force codes are carried over from the locate;
                        // any other value, null included, is replaced by the configured default.
                        if (details.TimeInForce != "3" && details.TimeInForce != "4" && details.TimeInForce != "0")
                        {
                            OEMessage.TimeInForce = LocateSettings.DefaultTIF;
                        }
                        else
                        {
                            OEMessage.TimeInForce = details.TimeInForce;
                        }
                        // Example: CumQty 0 with OfferSize 500 gives an order quantity of 500,
                        // while CumQty 200 gives 200.
                        if (details.CumQty <= 0)
                        {
                            OEMessage.OrderQty = details.OfferSize;
                        }
                        else
                        {
                            OEMessage.OrderQty = details.CumQty;
                        }
                        var confirmationText = UIHelper.GetLocateSummary(details);
                        // With confirmLocate false the request is sent without asking; otherwise
                        // only a Yes answer sends it.
                        if (!confirmLocate || msgService.ShowMessage(confirmationText, "Locate Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                        {
                            _logger.Info("{Class} : {Method}, Summary: {Summary}.", nameof(StockLocateViewModel), nameof(RequestLocate),confirmationText);
                            // Example: EtbQty 1000 with an order quantity of 500 logs 1500.
                            _logger.Info("{Class} : {Method}, Available Locate Quantity: {Quantity}.", nameof(StockLocateViewModel), nameof(RequestLocate), details.EtbQty + OEMessage.OrderQty);
                            SendRequest(true);
                        }
                    }	
                }
            }
        }

        /// <summary>
        /// Resets OEMessage to the entry defaults, with ExpireTime at midnight of today's local
        /// date. Symbol and Account are emptied, so they must be set again before the next request.
        /// </summary>
        public void ClearFields()
        {
            OEMessage.OrderQty = LocateSettings.DefaultQty;
            OEMessage.Price = new Nullable<Decimal>(0);
            OEMessage.Side = "";
            OEMessage.Symbol = "";
            OEMessage.Account = "";
            OEMessage.Destination = "";
            OEMessage.Text = "";
            OEMessage.CommType = "\0";
            OEMessage.OrdType = "1";
            OEMessage.StopPx = 0;
            OEMessage.TimeInForce = LocateSettings.DefaultTIF;
            OEMessage.ExpireTime = new Nullable<DateTime>(DateTime.Now.Date);
        }

        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            // Double-clicks on an editable cell are left to the grid's editor.
            if (e.HitInfo.Column != null && e.HitInfo.Column.AllowEditing == DevExpress.Utils.DefaultBoolean.True)
            {
                return;
            }
            // In the DevExpress grid a negative RowHandle marks a non-data row such as a group
            // row. Only a left-button click on a data row within Data's count, with order creation
            // permitted, opens order entry.
            if (e.ChangedButton == MouseButton.Left && e.HitInfo.RowHandle >= 0 && e.HitInfo.RowHandle < Data.Count && PackageManager.Instance.WindowPermissionIsEnable("StockLocateWindow", "IsOrderCreationAllowed"))
            {
                CommandInfo commandInfo = new CommandInfo
                {
                    Command = "PopulateOE",
                    Args = new object[]
                    {
                        "Locate",
                        e.Source.DataControl.GetRow(e.HitInfo.RowHandle)
                    }
                };
                ActionManager.Instance.PerformAction(commandInfo);
            }
        }

        #endregion

        private void GeneralSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GeneralSettings.TimeZone):
                // An empty property name conventionally means every property changed, so it also
                // triggers a refresh.
                case "":
                    UpdateTransactTimeExpression();
                    break;
            }
        }

        /// <summary>
        /// Update Transact Time Expression when TimeZone changes.
        /// </summary>
        private void UpdateTransactTimeExpression()
        {
            var timeZoneString = Settings.Instance.GeneralSettings.TimeZone;
            TimeZoneInfo timeZone;
            // Unset or unknown zone names fall back to the machine's local zone, and a known entry
            // without a TimeZoneInfo value falls back to UTC.
            if (string.IsNullOrEmpty(timeZoneString) || !StaticData.Instance.CmbTimeZones.Contains(timeZoneString))
            {
                timeZone = TimeZoneInfo.Local;
            }
            else
            {
                timeZone = StaticData.Instance.CmbTimeZones[timeZoneString].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc);
            }
            // The offset is taken when this runs, so a daylight-saving change takes effect only on
            // the next call. Invariant culture keeps a period as the decimal point: UTC+5:30 gives
            // AddHours([TransactTime], 5.5) and UTC-4 gives AddHours([TransactTime], -4).
            TransactTimeExpression = $"AddHours([TransactTime], {timeZone.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }

        public virtual object ParentViewModel { get; set; }

        #region Properties for Save/UpdateState

        /// <summary>
        /// Both overrides only defer to the base, so the saved state holds just Name, ReferenceId
        /// and registered children.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();

            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
        }

        #endregion
    }
}
