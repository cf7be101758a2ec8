/*
 * Parent window view model for plan details, carrying the window title and the fee-and-commission
 * summary that PlanDetailsViewModel copies when given this object as its parent.
 */
using Client.LibBO.Transactional;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

#region Using Directives


#endregion

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class PlanDetailsWindowViewModel : StateAwareViewModel
    {
        public virtual string WindowTitle { get; set; } // Window title

        public virtual FeeAndCommissionModel PlanDetailsSummary { get; set; }

        public PlanDetailsWindowViewModel()
        {
            
        }
    }
}
