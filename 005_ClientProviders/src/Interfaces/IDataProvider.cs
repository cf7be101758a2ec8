/*
 * Provider that answers a request either as a plain object or cast to a type the caller chooses.
 */
using System.Buffers;
using System.Dynamic;

namespace Client.Providers.Interfaces
{
    public interface IDataProvider<TRequest> : IProvider
    {
        object GetData(TRequest requestInfo);

        TResult GetData<TResult>(TRequest requestInfo);
    }
}
