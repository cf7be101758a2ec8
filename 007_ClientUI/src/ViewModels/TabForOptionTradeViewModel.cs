/*
 * Supplies the all-orders, open-orders and executions query requests for the option-trade blotter
 * tabs, and rebuilds them each time DevExpress assigns a new Parameter. The string "Default"
 * selects fixed queries, or paginated ones if the window permission read in the constructor allows
 * it. Any other string becomes the filter text for keyed filtered queries. Predicate and
 * BlotterType are mirrored from a parent BlotterOptionTradeWindowViewModel through its
 * PropertyChanged event, which is hooked when ParentViewModel is assigned. Predicate must arrive
 * before a filter Parameter, because it is built into the query keys.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Client.LibBO.Transactional;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class TabForOptionTradeViewModel : ISupportParameter, ISupportParentViewModel
    {
        #region Constructor

        /// <summary>
        /// The permission is read once here and decides, for every later Default Parameter, whether
        /// the pagination query types are used.
        /// </summary>
        public TabForOptionTradeViewModel()
        {
            IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("BlotterOptionTradeWindow", "AllowPaginationOptionBlotter");
        }

        #endregion

        #region Properties

        public virtual QueryRequest AllOrdersParam { get; set; }
        public virtual QueryRequest OpenOrdersParam { get; set; }
        public virtual QueryRequest ExecutionsParam { get; set; }
        public virtual string UpdateParamQuery { get; set; }
        public virtual object Parameter { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual BlotterViewType BlotterType { get; set; }
        public string Predicate { get; set; }
        public bool IsPaginationAllow { get; set; }
        public virtual bool IsFiltered { get; set; }

        #endregion

        #region Fields

        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");

        #endregion

        #region Events

        /// <summary>
        /// Run by the POCO runtime after Parameter changes. A null or non-string Parameter leaves
        /// the current queries as they are. Exceptions are logged and swallowed, so query
        /// properties assigned earlier in the same call keep their new values while later ones are
        /// not replaced.
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            try
            {
                if (Parameter is string queryString)
                {
                    if (queryString == "Default")
                    {
                        UpdateParamQuery = queryString;

                        if (IsPaginationAllow)
                        {
                            _logger.Info("{Class} : {Method}, Loading Tabs View Model with Default Pagination Query.", nameof(TabForOptionTradeViewModel), nameof(OnParameterChanged));
                            // The return keeps the plain default queries below from overwriting
                            // these paginated ones.
                            AllOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionOrder, false);
                            OpenOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionOpenOrders, false);
                            ExecutionsParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOptionExecutions, false);
                            return;
                        }

                        _logger.Info("{Class} : {Method}, Loading Tabs View Model with Default Query.", nameof(TabForOptionTradeViewModel), nameof(OnParameterChanged));
                        AllOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OrderOptionTrade, false);
                        OpenOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OpenOrdersOptionTrade, false);
                        ExecutionsParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.ExecutionsOptionTrade, false);
                        return;
                    }

                    _logger.Info("{Class} : {Method}, Loading Tabs View Model with Filtered Query.", nameof(TabForOptionTradeViewModel), nameof(OnParameterChanged));
                    UpdateParamQuery = queryString;
                    // The last argument is a key built from the query type, the current Predicate,
                    // the user description and the booth. Predicate P, user U and booth B give
                    // FilteredAllOrderOptionTradeRecords_P_U_B_AllOrder, while the _OpenOrder and
                    // _Executions suffixes keep the three tab keys apart.
                    AllOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredAllOrderOptionTradeRecords, false, UpdateParamQuery, "", $"{QueryType.FilteredAllOrderOptionTradeRecords}_{Predicate}_{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_AllOrder");
                    OpenOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredOpenOrdersOptionTradeRecords, false, UpdateParamQuery, "", $"{QueryType.FilteredOpenOrdersOptionTradeRecords}_{Predicate}_{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_OpenOrder");
                    ExecutionsParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredExecOrderOptionTradeRecords, false, UpdateParamQuery, "", $"{QueryType.FilteredExecOrderOptionTradeRecords}_{Predicate}_{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_Executions");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Run by the POCO runtime when a parent is assigned; subscribing here lets later parent
        /// changes reach this view model. A parent without INotifyPropertyChanged is accepted but
        /// forwards nothing.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null)
            {
                if (ParentViewModel is INotifyPropertyChanged notifyObj)
                {
                    notifyObj.PropertyChanged += NotifyProperty_PropertyChanged;
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Only a BlotterOptionTradeWindowViewModel parent is mirrored, and only its BlotterType
        /// and Predicate. Values are read from the parent itself rather than from the event args,
        /// so each copy is the parent's current value.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel != null && ParentViewModel is BlotterOptionTradeWindowViewModel parentVM)
            {
                switch (e.PropertyName)
                {
                    case nameof(BlotterOptionTradeWindowViewModel.BlotterType):
                        BlotterType = parentVM.BlotterType;
                        break;

                    case nameof(BlotterOptionTradeWindowViewModel.Predicate):
                        Predicate = parentVM.Predicate;
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion

    }
}
