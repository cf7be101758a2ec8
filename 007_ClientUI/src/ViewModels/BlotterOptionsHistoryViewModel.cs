/*
 * Supplies the order-specific data fetch for the generic history blotter; paging and filtering are
 * handed to the base class, which calls GetData.
 */
using System.Threading.Tasks;
using Client.LibBO.Transactional;
using Client.Providers.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Xpf.Grid;

namespace Client.UI.ViewModels
{
    [GenerateViewModel]
    public class BlotterOptionsHistoryViewModel : BlotterHistoryViewModel<Order>
    {
        public BlotterOptionsHistoryViewModel() : base()
        {
            Name = "BlotterOptionsHistoryViewModel";
        }

        /// <summary>
        /// Forwards page size, page number and filters unchanged to the archive service.
        /// </summary>
        protected override Task<ArchiveData<Order>> GetData(int take, int pageNumber, ArchiveFilterSet filters)
        {
            return ArchiveDataService.GetOrdersAsync(take, pageNumber, filters);
        }
    }
}
