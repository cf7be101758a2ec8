/*
 * Request endpoint that also offers Pull, an observable of responses.
 */
using System;

namespace Client.Communication.Interfaces;

public interface IRequestPullEndPoint<in TRequest, out TResponse> : ICommunicationEndPoint<TRequest, TResponse>
{
    IObservable<TResponse> Pull();
}
