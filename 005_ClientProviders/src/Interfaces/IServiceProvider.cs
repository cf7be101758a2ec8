/*
 * Provider that sends data of any type and returns an untyped result.
 */
using System;

namespace Client.Providers.Interfaces
{
    public interface IServiceProvider : IProvider
    {
        object SendData<TData>(TData data);
    }
}
