using System.Threading.Tasks;
using Client.LibBO.Transactional;
using Client.Providers.Utilities;

namespace Client.Services.Interfaces
{
    /// <summary>
    /// Paged archive queries, one page per call; pageNumber starts at 1.
    /// </summary>
    public interface IArchiveDataService
    {
        /// <summary>
        /// Get all Orders from the Archives that meets specific filters passed.
        /// </summary>
        Task<ArchiveData<Order>> GetOrdersAsync(int take, int pageNumber, ArchiveFilterSet filters);

        /// <summary>
        /// Get all Executions from the Archives based on filters passed.
        /// </summary>
        Task<ArchiveData<Execution>> GetExecutionsAsync(int take, int pageNumber, ArchiveFilterSet filters);

        /// <summary>
        /// Get all Audit Trails from the Archives based on filters passed.
        /// </summary>
        Task<ArchiveData<AuditTrail>> GetAuditTrailsAsync(int take, int pageNumber, ArchiveFilterSet filters);
    }
}
