/*
 * Loads the detailed fee and commission methods behind one plan summary for display. When
 * ParentViewModel is set to a PlanDetailsWindowViewModel, the summary is copied and, if present,
 * GetPlanDetailsData runs on a thread-pool thread. It fills Data with the method rows and sets
 * IsShowFormula when there are no rows or the load fails; IsShowLoader starts true and is cleared
 * when the load finishes.
 */
#region Using Directives

using Client.LibBO.Transactional;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Client.Providers.Utilities;

#endregion

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class PlanDetailsViewModel : ISupportParentViewModel
    {
        #region Constructor & destructor

        public PlanDetailsViewModel()
        {
            
        }
        #endregion
        #region Public Methods

        #endregion
        #region Properties
        public virtual ObservableCollection<PlanDetailsModel> Data { get; set; }
        public virtual FeeAndCommissionModel PlanDetailsSummary { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual bool IsShowFormula { get; set; }
        public virtual bool IsShowLoader { get; set; } = true;
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        #endregion
        #region Reactive Subscriptions, and Annotated Methods
        protected virtual void OnParentViewModelChanged()
        {
            _logger.Info("{Class} : {Method}, Loading PlanDetails window.", nameof(PlanDetailsViewModel), nameof(OnParentViewModelChanged));
            if (ParentViewModel == null)
                return;
            var ordersVM = ParentViewModel as PlanDetailsWindowViewModel;
            if (ordersVM != null)
            {
                PlanDetailsSummary = ordersVM.PlanDetailsSummary;
                if (PlanDetailsSummary is not null)
                {
                    // Task.Run keeps the blocking Result call in GetPlanDetailsData off the
                    // calling thread.
                    Task.Run(() => GetPlanDetailsData());
                }

            }
        }

        public void GetPlanDetailsData()
        {
            try
            {
                // Result blocks until the provider task completes, and a failure inside the task
                // arrives wrapped in an AggregateException, which the catch below handles.
                DetailedMethodForIxnevex data = Helper.GetPlanDetailsFromProvider<Task<DetailedMethodForIxnevex>>(PlanDetailsSummary.FormulaID).Result;
                // When the provider returns null, IsShowFormula keeps its previous value, false by
                // default.
                if (data is not null)
                {
                    if (data.MethodsForIxnevex is not null)
                    {
                        // The loader is hidden once the provider call has completed, whatever
                        // its outcome.
                        IsShowLoader = false;
                        Data = new ObservableCollection<PlanDetailsModel>(data.MethodsForIxnevex);
                        // An empty method list shows the formula instead of an empty grid, as does
                        // a null list.
                        if (Data.Count == 0)
                        {
                            IsShowFormula = true;
                        }
                        else
                        {
                            IsShowFormula = false;
                        }
                    }
                    else
                    {
                        IsShowFormula = true;
                    }
                }
            }
            catch (AggregateException age)
            {
                _logger.Info("{Class} : {Method}, catch: Aggregate exception in PlaneDetails.", nameof(PlanDetailsViewModel), nameof(GetPlanDetailsData));
                foreach (Exception ae in age.InnerExceptions)
                {
                    _logger.Error(ae, ae.Message);
                }
                // Exceptions other than AggregateException are not caught here, though the finally
                // block still clears the loader.
                IsShowFormula = true;
            }
            finally
            {
                IsShowLoader = false;
            }
        }
        #endregion
    }
}
