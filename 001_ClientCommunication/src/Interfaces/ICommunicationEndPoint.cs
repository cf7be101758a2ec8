/*
 * Endpoint contract: Run plus Send returning an observable of responses; the generic form adds a
 * typed Send.
 */
using System;

namespace Client.Communication.Interfaces;

public interface ICommunicationEndPoint : IDisposable
{
    void Run();

    IObservable<object> Send(object request);
}

public interface ICommunicationEndPoint<in TRequest, out TResponse> : ICommunicationEndPoint
{
    IObservable<TResponse> Send(TRequest request);
}
