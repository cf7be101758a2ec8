/*
 * Exposes connection state as an observable stream of EndPointState values.
 */
using System;

namespace Client.Communication.Interfaces;

public interface IServerState
{
    IObservable<EndPointState> ConnectionState { get; }
}
