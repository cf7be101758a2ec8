/*
 * Data provider whose results are live streams. Callers unsubscribe with the same request and can
 * observe the endpoint connection state.
 */
using System;
using System.Dynamic;
using Client.Communication;

namespace Client.Providers.Interfaces
{
    public interface IStreamableDataProvider<TRequest> : IDataProvider<TRequest>
    {
        void UnSubscribe(TRequest requestInfo);

        IObservable<EndPointState> ConnectionState { get; }
    }
}
