using System;
using System.Reactive.Disposables;

namespace Client.Common.Utilities;

/// <summary>
/// Shared helpers of the client libraries.
/// </summary>
public static class Global
{
    /// <summary>
    /// Registers the disposable with the composite, so it is released together with it, and
    /// returns it for chaining.
    /// </summary>
    public static T Cleanup<T>(this T disposable, CompositeDisposable cleanup) where T : IDisposable
    {
        cleanup.Add(disposable);
        return disposable;
    }
}
