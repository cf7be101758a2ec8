/*
 * Loads archived executions, audit trails and orders asynchronously by a filter string, and sets
 * the user name and booth id for its HTTP client.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Client.LibBO.Transactional;

namespace Client.Providers.Interfaces
{
    public interface IArchiveDataProvider : IProvider
    {
        Task<ArchiveData<Execution>> GetExecutionsAsync(string filter);

        Task<ArchiveData<AuditTrail>> GetAuditTrailsAsync(string filter);

        Task<ArchiveData<Order>> GetOrdersAsync(string filter);

        void SetHttpClientCredentials(string username, string boothId);
    }
}
