/*
 * Provider that reads and saves a client's settings asynchronously as SettingDTO objects.
 */
using System.Threading.Tasks;
using Client.LibBO.DTOs;

namespace Client.Providers.Interfaces
{
    public interface ISettingsProvider : IProvider
    {
        Task<SettingDTO> GetSettingAsync(SettingDTO data);
        Task<bool> SaveSettingAsync(SettingDTO data);
    }
}
