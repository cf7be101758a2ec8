/*
 * Two calls made in order share one field. CheckForUpdatesAsync downloads a newer installer and
 * records its path in _downloadedInstallerPath. InstallSilentlyDownloadedUpdates, called later,
 * starts that installer, and does nothing if no path was recorded or the file has gone. A single
 * static HttpClient serves every instance.
 */
using System.IO;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using NLog;
using Shared.WPF.Helpers;
using Shared.WPF.Services.Interfaces;

namespace Shared.WPF.Services
{
    /// <summary>
    /// Asks the update server for the current client version, answered as JSON
    /// {"Version": "2.2.3.0", "DownloadUrl": "http://host/Client.msi"}. When that version is newer
    /// than the running program's, the installer is downloaded to the temp folder, and it is run
    /// silently when the application shuts down. Any failure is logged and leaves the program as
    /// it is.
    /// </summary>
    public class AutoUpdaterService : IAutoUpdaterService
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);
        private string _downloadedInstallerPath;

        public async Task CheckForUpdatesAsync(string updateConfigFileUrl)
        {
            try
            {
                _logger.Info("Checking for updates at {url}", updateConfigFileUrl);
                var answer = JsonConvert.DeserializeObject<VersionInfo>(await _httpClient.GetStringAsync(updateConfigFileUrl));
                // Uses the entry assembly's version, or this library's when there is no entry
                // assembly.
                var currentVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                if (answer == null || !Version.TryParse(answer.Version, out var latestVersion) || latestVersion <= currentVersion)
                {
                    _logger.Info("No update: running {current}, server has {latest}.", currentVersion, answer?.Version);
                    return;
                }

                // A relative DownloadUrl is resolved against the config file's URL, so a bare
                // Client.msi means the same folder as the config file. An absolute DownloadUrl is
                // used as it is.
                var downloadUri = new Uri(new Uri(updateConfigFileUrl), answer.DownloadUrl);
                // The installer keeps the file name from the URL path, and an existing temp file
                // with that name is overwritten.
                var installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(downloadUri.LocalPath));
                _logger.Info("Downloading update {latest} from {uri} to {path}", latestVersion, downloadUri, installerPath);
                await File.WriteAllBytesAsync(installerPath, await _httpClient.GetByteArrayAsync(downloadUri));
                // The path is recorded only after the whole file has been written, so a failed
                // download leaves nothing for the install step.
                _downloadedInstallerPath = installerPath;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Update check failed.");
            }
        }

        public void InstallSilentlyDownloadedUpdates()
        {
            if (_downloadedInstallerPath == null || !File.Exists(_downloadedInstallerPath))
            {
                return;
            }

            try
            {
                _logger.Info("Installing update {path}", _downloadedInstallerPath);
                // An .msi file is not run directly but through msiexec /i, with no UI and no
                // restart. Any other file is started itself with the same switches.
                if (Path.GetExtension(_downloadedInstallerPath).Equals(".msi", StringComparison.OrdinalIgnoreCase))
                {
                    ProcessHelper.StartProcess("msiexec", $"/i \"{_downloadedInstallerPath}\" /quiet /norestart");
                }
                else
                {
                    ProcessHelper.StartProcess(_downloadedInstallerPath, "/quiet /norestart");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Starting the update installer failed.");
            }
        }

        private class VersionInfo
        {
            public string Version { get; set; }
            public string DownloadUrl { get; set; }
        }
    }
}
