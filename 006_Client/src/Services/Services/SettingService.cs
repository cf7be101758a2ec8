/*
 * Moves user settings between the client and the settings provider, compressing the settings text
 * on save and decompressing it on load. The provider is looked up on every call under the class
 * name. A missing provider gives an empty string or false rather than an exception.
 */
using System.Threading.Tasks;
using Client.Global.Helper;
using Client.Interfaces;
using Client.LibBO.DTOs;
using Client.Providers;
using Client.Providers.Interfaces;

namespace Client.Services.Services
{
    public class SettingService : ISettingService
    {
        public async Task<string> GetSettingFromServerAsync(SettingDTO settingModel)
        {
            ISettingsProvider provider = GlobalProvider.Instance.GetProvider<ISettingsProvider>(nameof(SettingService));
            if (provider == null)
            {
                return string.Empty;
            }

            var setting = await provider.GetSettingAsync(settingModel);
            // A null response and a response without settings text both give an empty string.
            if (setting?.userSettings != null)
            {
                // Reverses the compression that SaveSettingOnServerAsync applies before upload.
                return CompressionHelper.Decompress(setting.userSettings);
            }

            return string.Empty;
        }

        public async Task<bool> SaveSettingOnServerAsync(SettingDTO settingModel)
        {
            // Compress Data before save on Server.
            settingModel.userSettings = string.IsNullOrWhiteSpace(settingModel.userSettings) ? string.Empty : CompressionHelper.Compress(settingModel.userSettings);
            // The caller's DTO is changed in place: its settings become compressed and both
            // version fields are blanked, even when no provider is then found.
            settingModel.LocalVersion = string.Empty;
            settingModel.RemoteVersion = string.Empty;

            ISettingsProvider provider = GlobalProvider.Instance.GetProvider<ISettingsProvider>(nameof(SettingService));
            if (provider == null)
            {
                return false;
            }

            return await provider.SaveSettingAsync(settingModel);
        }
    }
}
