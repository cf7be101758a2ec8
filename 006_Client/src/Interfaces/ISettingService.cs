using System.Threading.Tasks;
using Client.LibBO.DTOs;

namespace Client.Interfaces
{
    /// <summary>
    /// Loads and saves one user's settings on the server; the payload is compressed while stored.
    /// </summary>
    public interface ISettingService
    {
        /// <summary>
        /// Get User Setting From Server
        /// </summary>
        /// <param name="settingModel"></param>
        /// <returns></returns>
        Task<string> GetSettingFromServerAsync(SettingDTO settingModel);

        /// <summary>
        /// save User settings to server
        /// </summary>
        /// <param name="settingModel"></param>
        /// <returns>false-failed, true-success</returns>
        Task<bool> SaveSettingOnServerAsync(SettingDTO settingModel);
    }
}
