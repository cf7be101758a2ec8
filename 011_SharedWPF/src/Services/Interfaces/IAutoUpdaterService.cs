/*
 * Update contract: check asynchronously against a configuration URL, then install updates that
 * were already downloaded.
 */
using System.Threading.Tasks;

namespace Shared.WPF.Services.Interfaces;

public interface IAutoUpdaterService
{
    Task CheckForUpdatesAsync(string updateConfigFileUrl);
    void InstallSilentlyDownloadedUpdates();
}
