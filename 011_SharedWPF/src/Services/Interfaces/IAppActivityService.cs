/*
 * Contract for an idle-timeout service, started with a minute count and stopped explicitly.
 */
using System;

namespace Shared.WPF.Services.Interfaces;

public interface IAppActivityService
{
    Action<bool> Shutdown { get; set; }

    void Init(int idleTimeoutMinutes);

    void Stop();
}
