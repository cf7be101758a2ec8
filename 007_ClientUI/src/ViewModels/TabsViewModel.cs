/*
 * Supplies the all-orders, open-orders and executions query requests for the blotter tabs, and
 * rebuilds them each time DevExpress assigns a new Parameter. "Default" selects fixed queries, or
 * paginated ones when the window permission read in the constructor allows it. Any other string is
 * filter text for keyed filtered queries. Filter state, the unknown-account flag, colour
 * arguments, BlotterType and Predicate are mirrored from a parent BlotterWindowViewModel through
 * its PropertyChanged event, hooked when ParentViewModel is assigned. BlotterType and Predicate
 * must be mirrored before a filter Parameter arrives, since both shape the query keys.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Client.LibBO.Transactional;
using Client.UI.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Client.UI.Managers;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class TabsViewModel : ISupportParameter, ISupportParentViewModel
    {
        #region Constructor

        public TabsViewModel()
        {
            // The permission is read once here and decides, for every later Default Parameter,
            // whether the pagination query types are used.
            IsPaginationAllow = PackageManager.Instance.WindowPermissionIsVisible("BlotterWindow", "AllowPaginationBlotter");
        }
        #endregion

        #region Properties

        public virtual QueryRequest AllOrdersParam { get; set; }
        public virtual QueryRequest OpenOrdersParam { get; set; }
        public virtual QueryRequest ExecutionsParam { get; set; }
        public virtual string UpdateParamQuery { get; set; }
        public virtual object Parameter { get; set; }
        public virtual object ParentViewModel { get; set; }
        public bool IsPaginationAllow { get; set; }
        public virtual bool IsFiltered { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual bool IsUnknownAccountBlotter { get; set; }
        public virtual BlotterViewType BlotterType { get; set; }
        public string Predicate { get; set; }

        #endregion

        #region Fields

        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");

        #endregion

        #region Events

        /// <summary>
        /// Run by the POCO runtime after Parameter changes. A null or non-string Parameter leaves
        /// the current queries untouched. Exceptions are logged and swallowed, so properties
        /// assigned earlier in the same call keep their new values while later ones are not
        /// replaced.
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
                            _logger.Info("{Class} : {Method}, Loading Tabs View Model with Default Pagination Query.", nameof(TabsViewModel), nameof(OnParameterChanged));
                            AllOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOrder, false);
                            OpenOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationOpenOrders, false);
                            // The return keeps the plain default queries below from overwriting
                            // these paginated ones.
                            ExecutionsParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PaginationExecutions, false);
                            return;
                        }

                        _logger.Info("{Class} : {Method}, Loading Tabs View Model with Default Query.", nameof(TabsViewModel), nameof(OnParameterChanged));
                        AllOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Orders, false);
                        OpenOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OpenOrders, false);
                        ExecutionsParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Executions, false);
                        return;
                    }

                    _logger.Info("{Class} : {Method}, Loading Tabs View Model with Filtered Query.", nameof(TabsViewModel), nameof(OnParameterChanged));
                    UpdateParamQuery = queryString;
                    // For the unknown-order blotter the key prefix is the blotter type name alone,
                    // and Predicate is left out; otherwise it joins FilteredAllOrderRecords and
                    // Predicate. With Predicate P, user U and booth B, the all-orders key is
                    // FilteredAllOrderRecords_P_U_B_AllOrder, or UnknowOrderBlotter_U_B_AllOrder
                    // for that blotter type.
                    var queryType = BlotterType == BlotterViewType.UnknowOrderBlotter ? $"{BlotterViewType.UnknowOrderBlotter}" : $"{QueryType.FilteredAllOrderRecords}_{Predicate}";
                    // All three tabs share one prefix, including the FilteredAllOrderRecords name,
                    // so only the _AllOrder, _OpenOrder and _Executions suffixes tell their keys
                    // apart.
                    AllOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredAllOrderRecords, false, UpdateParamQuery, "", $"{queryType}_{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_AllOrder");
                    OpenOrdersParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredOpenOrdersRecords, false, UpdateParamQuery, "", $"{queryType}_{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_OpenOrder");
                    ExecutionsParam = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.FilteredExecOrderRecords, false, UpdateParamQuery, "", $"{queryType}_{StaticData.Instance.OriginatingUserDesc}_{StaticData.Instance.BoothID}_Executions");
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

        #region Private Method

        /// <summary>
        /// Only a BlotterWindowViewModel parent is mirrored, and only the five named properties;
        /// values are read from the parent, not from the event args. Colour changes go through
        /// ChangeColor, so calling it directly has the same effect.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel != null && ParentViewModel is BlotterWindowViewModel parentVM)
            {
                switch (e.PropertyName)
                {
                    case nameof(BlotterWindowViewModel.ColorArgs):
                        ChangeColor(parentVM.ColorArgs);
                        break;

                    case nameof(BlotterWindowViewModel.IsFiltered):
                        IsFiltered = parentVM.IsFiltered;
                        break;

                    case nameof(BlotterWindowViewModel.IsUnknownAccountBlotter):
                        IsUnknownAccountBlotter = parentVM.IsUnknownAccountBlotter;
                        break;

                    case nameof(BlotterWindowViewModel.BlotterType):
                        BlotterType = parentVM.BlotterType;
                        break;

                    case nameof(BlotterWindowViewModel.Predicate):
                        Predicate = parentVM.Predicate;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// ColorArgs is virtual, so this assignment notifies bindings even when it is called from
        /// outside the parent relay.
        /// </summary>
        public void ChangeColor(RoutedEventArgs args)
        {
            ColorArgs = args;
        }
        #endregion
    }
}
