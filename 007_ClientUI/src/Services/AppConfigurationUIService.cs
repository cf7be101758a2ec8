using Microsoft.Extensions.Configuration;
using Shared.WPF.Services;

namespace Client.UI.Services
{
    /// <summary>
    /// The application settings (appsettings.json) as the UI reads them, e.g. ["IsMKRAllowed"].
    /// </summary>
    public static class AppConfigurationUIService
    {
        public static IConfiguration Instance { get; } = new AppConfigurationService();
    }
}
