/*
 * Drives a live executions grid. Assigning a QueryRequest to Parameter makes OnParameterChanged
 * look up a streamable provider and subscribe to its Execution cache. Added and removed rows are
 * moved onto the dispatcher into Data, which updates ExecutionCount and, when pagination is off, a
 * running LastSharesTotal. Search and Clear build a new pagination query from the Symbol, Account
 * and Destination fields; before replacing Parameter they unsubscribe the old query and empty the
 * grid, so the new stream starts from an empty collection. Property changes on the parent tab
 * drive window color linking and the blotter type, and general settings changes rebuild the grid's
 * time-zone expression. Dispatcher shutdown disposes the data, connection-state and linked-window
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DynamicData;
using ReportExporter.Model;
using System.Linq;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.UI.Views;
using NLog;
using Client.Communication;
using Expression = System.Linq.Expressions.Expression;
using DevExpress.Xpf.Editors;
using System.Dynamic;
using Client.Global.Extensions;
using Application = System.Windows.Application;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using System.Reactive.Linq;
using Client.Providers;
using Client.Global.CustomCollections;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// POCO generation makes the virtual properties raise change notifications, and it calls
    /// OnParameterChanged and OnParentViewModelChanged when Parameter or ParentViewModel is
    /// assigned.
    /// </summary>
    [POCOViewModel]
    public class ExecBlotterViewModel : ISupportParameter, IDefaultInputBinding, ISupportParentViewModel
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// ClearGrid empties this collection, and the dispatcher-side subscription in
        /// OnParameterChanged fills it.
        /// </summary>
        private CustomObservableCollection<Execution> dataCollection = new CustomObservableCollection<Execution>();
        public  CustomObservableCollection<Execution> Data { get => dataCollection; set => dataCollection = value; }



        // --- Disposables ---
        private IDisposable? gridDataSubscription;
        /// <summary>
        /// Created only when pagination is not allowed; it feeds LastSharesTotal from the whole
        /// cache.
        /// </summary>
        private IDisposable? gridDataSubscription_LastShareTotal;
        private IDisposable? connectionStateSubscription;
        /// <summary>
        /// Static, so each new instance replaces the service that every instance shares.
        /// </summary>
        private static CustomMessageBoxService MessageBoxService;
        private IDisposable? linkedWindowSubscription;

        public virtual GeneralSettings GeneralSettingsWindowSettings { get; set; }
        /// <summary>
        /// A grid expression that shifts TransactTime by the chosen zone's current UTC offset, for
        /// example "AddHours([TransactTime], -5)" for a zone five hours behind UTC.
        /// </summary>
        public virtual string TransactTimeExpression { get; set; }
        public virtual string Symbol { get; set; } = "";
        public virtual List<object> Account { get; set; }
        public virtual List<object> Destination { get; set; }
        public virtual int ExecutionCount { get; set; }
        public virtual decimal LastSharesTotal { get; set; }
        public virtual ReportProgressBarModel ProgressBarModel { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual OrderBlotterWindowSettings OrderBlotterWindowSettings { get; set; }
        public virtual ShowSearchPanelMode ShowSearchPanelMode { get; set; } = ShowSearchPanelMode.Default;
        public virtual bool IsPaginationAllow { get; set; }
        public string FilterKeyword { get; set; }
        public BlotterViewType BlotterType { get; set; }
        public virtual string FilterString { get; set; }
        public virtual bool IsFilterEnabled { get; set; }
        /// <summary>
        /// Holds the link color chosen in the color editor; "#00FFFFFF" means no link.
        /// </summary>
        private string selectedColor { get; set; }


        public ExecBlotterViewModel()
        {
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;
            OrderBlotterWindowSettings = Managers.Settings.Instance.OrderBlotterWindowSettings;
            ProgressBarModel = new ReportProgressBarModel();
            ProgressBarModel.PropertyChanged += BarModel_PropertyChanged;
            MessageBoxService = new CustomMessageBoxService();
            // Hooks shutdown of the constructing thread's dispatcher, which is where all
            // subscriptions are released.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            GeneralSettingsWindowSettings.PropertyChanged += GeneralSettingsWindowSettings_PropertyChanged;

            // Runs last so the expression exists before the first change notification from
            // settings.
            UpdateTransactTimeExpression();
        }





        //This resets the Symbol, Account and Destination search fields
        public virtual void Clear()
        {
            // Acts only while a query is active. Unsubscribing first disposes the old stream and
            // empties Data before the new Parameter value starts a fresh subscription.
            if (Parameter is QueryRequest)
            {
                Unsubscribe(Parameter);

                ClearFilterFields();

                // Empty filter arguments give the unfiltered pagination query, and assigning
                // Parameter starts its subscription.
                Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationExecutions, false, "", "", "");
            }
        }

        private void ClearFilterFields()
        {
            Symbol = null;
            Symbol = "";
            Account = null;
            Destination = null;
            FilterKeyword = "";
        }

        /// <summary>
        /// Prepare query request against selection parameters & replace it with the last one
        /// </summary>
        public virtual void Search()
        {
            if (Parameter is QueryRequest request)
            {
                var queryType = (QueryType)request.QueryType;

                // When every field is empty, a filtered query is switched back to the unfiltered
                // one, and an unfiltered query is left running.
                if (string.IsNullOrEmpty(Symbol) && (Account == null || Account.Count < 1) && (Destination == null || Destination.Count < 1))
                {
                    //If all search params are null, clear set of current loaded data.
                    if (queryType == QueryType.PaginationFilterExecutions)
                        Clear();

                    return;
                }

                var query = UIHelper.GetFilterQueryForPagination(Symbol, Account, null, Destination);

                // Searching again with an identical filter keeps the current subscription.
                // ClearFilterFields resets FilterKeyword, so the same search after Clear does
                // resubscribe.
                if (FilterKeyword == query)
                    return;

                FilterKeyword = query;

                Unsubscribe(Parameter);

                // The query key joins the type and the filter text, so each distinct filter gets
                // its own key, e.g. "PaginationFilterExecutions_" followed by the filter.
                Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationFilterExecutions, false, query, "", $"{QueryType.PaginationFilterExecutions}_{query}");
            }
        }


        #region - BarModel_PropertyChanged -

        /// <summary>
        /// BarModel_PropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BarModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler sees every property change but acts only on an error flag. Resetting
            // IsFileError first means the notifications caused by the resets below fall through
            // without showing a second message.
            if (ProgressBarModel.IsFileError)
            {
                ProgressBarModel.IsFileError = false;
                ProgressBarModel.ShowProgressbar = false;
                ProgressBarModel.ProgressValue = 0;
                // The message box is shown through the service's dispatcher.
                var res = MessageBoxService.Dispatcher.Invoke(() =>
                {
                    return MessageBoxService.ShowMessage(ProgressBarModel.ErrorMsg, "Error", MessageButton.OK, MessageIcon.Error);
                });
            }
        }
        #endregion

        #region - ParentViewModelChanged -
        /// <summary>
        /// OnParentViewModelChanged
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel is not null)
            {
                // Only parents that raise PropertyChanged can push color and blotter-type changes
                // into this view model.
                if (ParentViewModel is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += NotifyProperty_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// NotifyProperty_PropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyProperty_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel is not null)
            {
                if (ParentViewModel is TabsViewModel tab)
                {
                    // Only ColorArgs and BlotterType are handled; other property names are
                    // ignored.
                    switch (e.PropertyName)
                    {
                        case "ColorArgs":
                            ChangeColor(tab.ColorArgs);
                            break;
                        case "BlotterType":
                            {
                                BlotterType = tab.BlotterType;

                                // The pagination permission is checked only for order blotter
                                // types, and the search box is added to the search panel only when
                                // that permission is granted.
                                if (BlotterType == BlotterViewType.OrderBlotter || BlotterType == BlotterViewType.OrderBlotterPersisted)
                                {
                                    IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("BlotterWindow", "AllowPaginationBlotter");
                                    if (IsPaginationAllow)
                                        ShowSearchPanelMode = ShowSearchPanelMode.Default | ShowSearchPanelMode.SearchBox;
                                }

                                break;
                            }
                    }
                }
            }
        }

        #endregion
#pragma warning disable
        public void FocusedRowChange(FocusedRowChangedEventArgs e)
        {
            // Publishes the focused row's symbol to windows linked by the same color. No color, or
            // the "#00FFFFFF" no-link value, publishes nothing.
            if (e.NewRow != null && !string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
            {
                dynamic args = new ExpandoObject();
                args.Symbol = ((Execution)e.NewRow).Symbol;
                LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor, args);
            }
        }
#pragma warning restore

        /// <summary>
        /// Logic to handle GeneralSettingsWindowSettings.PropertyChanged Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeneralSettingsWindowSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Both time-zone settings rebuild the expression, so the grid's shifted times
                // follow the settings.
                case nameof(GeneralSettings.TimeZone):
                case "UseUTCTimeZone":
                    UpdateTransactTimeExpression();
                    break;
            }
        }

        private void UpdateTransactTimeExpression()
        {
            var timeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;

            TimeZoneInfo result;

            // An empty or unknown zone name falls back to the machine's local zone. A known entry
            // without a TimeZoneInfo value falls back to UTC.
            if (string.IsNullOrEmpty(timeZone) || !StaticData.Instance.CmbTimeZones.Contains(timeZone))
            {
                result = TimeZoneInfo.Local;
            }
            else
            {
                result = StaticData.Instance.CmbTimeZones[timeZone].GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc);
            }

            // The offset is taken at the current instant, and invariant formatting keeps a dot in
            // fractions: a zone at UTC+5:30 gives "AddHours([TransactTime], 5.5)".
            TransactTimeExpression = $"AddHours([TransactTime], {result.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }

        /// <summary>
        /// Logic to handle Dispatcher.CurrentDispatcher.ShutdownStarted Event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDispatcher_ShutdownStarted(object? sender, EventArgs e)
        {
            if (Parameter != null)
            {
                Unsubscribe(Parameter);
                if (!IsPaginationAllow)
                {
                    Unsubscribe(Parameter);
                }
            }

            gridDataSubscription?.Dispose();
            gridDataSubscription_LastShareTotal?.Dispose();
            connectionStateSubscription?.Dispose();
            // Detaches from the settings singleton, whose lifetime is independent of this
            // instance.
            Managers.Settings.Instance.GeneralSettings.PropertyChanged -= GeneralSettingsWindowSettings_PropertyChanged;
            UnSubscribeForLinked();
        }

        /// <summary>
        /// Logic to UnSubscibe live data from server
        /// </summary>
        /// <param name="_parameter"></param>
        public void Unsubscribe(object _parameter)
        {
            _logger.Info("{Class} : {Method}, Closing Execution order", nameof(ExecBlotterViewModel), nameof(Unsubscribe));

            // The grid is cleared even when the parameter is not a QueryRequest.
            ClearGrid();

            if (_parameter is QueryRequest queryRequest)
            {
                var queryKey = queryRequest.QueryObject.QueryKey;

                // The unsubscribe request reuses the original query type and key, so the provider
                // can match the stream it is serving.
                var unsbscribedQueryRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)queryRequest.QueryType, queryKey);

                var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unsbscribedQueryRequest.Provider);

                // If no provider is registered under that name, nothing is sent.
                provider?.UnSubscribe(unsbscribedQueryRequest.QueryObject);
            }
        }

        /// <summary>
        /// Clear Client side grid data & unsubscribe from data source
        /// </summary>
        private void ClearGrid()
        {
            // Setting the field to null after disposing makes repeated ClearGrid calls harmless.
            gridDataSubscription?.Dispose();
            gridDataSubscription = null;
            Data.Clear();
        }

        public virtual object Parameter { get; set; }

        public InputBindingCollection DefaultInputBindings { get; set; }
        public virtual InputBindingCollection MyInputBindings { get; set; }

        public virtual int ConnectionState { get; set; }


        #region - ShortCutsAction
        /// <summary>
        /// ShortcutActions Load
        /// </summary>
        public void Onload()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }
        #endregion

        protected virtual void OnParameterChanged()
        {
            try
            {
                if (Parameter is QueryRequest queryRequest)
                {
                    var provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.Provider);

                    // Connection state changes are marshalled to the dispatcher before being
                    // stored as an int.
                    connectionStateSubscription = provider?.ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);

                    if (provider is not null)
                    {
                        // Only Add and Remove change reasons pass, so updates to existing
                        // executions do not reach the grid. Each change set is split into an add
                        // list and a remove list.
                        gridDataSubscription = provider.GetData<IObservableCache<Execution, string>>(queryRequest.QueryObject).Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                            .Select(updates =>
                            {
                                var add = updates.Where(x => x.Reason.Equals(ChangeReason.Add)).Select(y => y.Current).ToList();
                                var remove = updates.Where(x => x.Reason.Equals(ChangeReason.Remove)).Select(y => y.Current).ToList();

                                return (add, remove);
                            })
                            .ObserveOnDispatcher().Subscribe(updates =>
                            {
                                // When filtering is on, FilterString is cleared while rows change
                                // and then restored, so the grid re-applies the same filter to the
                                // updated set.
                                var prevFilter = FilterString;

                                if (IsFilterEnabled)
                                    FilterString = null;

                                if (updates.add.Any())
                                {
                                    Data.AddRange(updates.add, 500);
                                }
                                if (updates.remove.Any())
                                {
                                    Data.RemoveRange(updates.remove, 500);
                                }

                                if (IsFilterEnabled)
                                    FilterString = prevFilter;

                                // ExecutionCount is recomputed after both adds and removes, so it
                                // always matches Data.
                                ExecutionCount = Data.Count;
                            });

                        if (!IsPaginationAllow)
                        {
                            //To Calculate LastShareTotal Value
                            gridDataSubscription_LastShareTotal = provider.GetData<IObservableCache<Execution, string>>(queryRequest.QueryObject).Connect().QueryWhenChanged(query =>
                            {
                                return query.Items.Sum(x => x.CompleteLastShares);
                            }).Subscribe(x =>
                            {
                                LastSharesTotal = x;
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is only logged, and subscriptions created before the
                // failure stay in place.
                _logger.Error(ex, ex.Message);
            }
        }

        public void ChangeColor(RoutedEventArgs args)
        {
            if (args.Source is PopupColorEdit color)
            {
                // Picking the no-link color drops the current link and stores the reset value, so
                // FocusedRowChange stops publishing.
                if (color.Text == "#00FFFFFF")
                {
                    UnSubscribeForLinked();
                    //Reset Back to Default Value
                    selectedColor = color.Text;
                    return;
                }

                // Switching to a different color releases the old link first. Re-picking the same
                // color subscribes again without releasing.
                if (color.Text != selectedColor)
                {
                    UnSubscribeForLinked();
                }

                selectedColor = color.Text;
                SubscribeForLinked(color.Text);
                _logger.Info("{Class} : {Method}, Link Blotter window with color code {source}", nameof(ExecBlotterViewModel), nameof(ChangeColor), color.Text);
            }
        }

        private void SubscribeForLinked(string color)
        {
            // The handle is kept so UnSubscribeForLinked can dispose it.
            linkedWindowSubscription = LinkedWindowManager.Instance
                .SubscribeLinkedWindow(color)
                .DistinctUntilChanged()
                .ObserveOnDispatcher()
                .Subscribe();
        }

        private void UnSubscribeForLinked()
        {
            // With no color ever chosen there is no link to release.
            if (string.IsNullOrEmpty(selectedColor))
            {
                return;
            }

            linkedWindowSubscription?.Dispose();
            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(selectedColor);
            _logger.Info("{Class} : {Method}, Link Blotter window with color code {selectedColor}", nameof(ExecBlotterViewModel), nameof(UnSubscribeForLinked), selectedColor);
        }
    }
}
