/*
 * View model contract: disposable, and carrying a settable string identifier.
 */
using System;

namespace Shared.WPF.Services.Interfaces;

public interface IAmViewModel : IDisposable
{
    string UniqueIdentifier { get; set; }
}
