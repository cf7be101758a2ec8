/*
 * Serves settings from one configuration root, built in the constructor from an optional
 * appsettings.json in the program's folder; every IConfiguration call is passed straight to that
 * root.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using NLog;

namespace Shared.WPF.Services
{
    /// <summary>
    /// The application's settings (ConfigServer, ApplicationType, IsAutoupdaterAllowed, ...) read
    /// once from appsettings.json beside the program. A missing file leaves every key null.
    /// </summary>
    public class AppConfigurationService : IConfiguration
    {
        private const string SETTINGS_FILE_NAME = "appsettings.json";
        private readonly IConfigurationRoot _configuration;
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);

        public AppConfigurationService()
        {
            // Looks in the program's base directory rather than the working directory, so a start
            // from another working folder still finds the file.
            _logger.Info("Loading {file} from {directory}.", SETTINGS_FILE_NAME, AppContext.BaseDirectory);
            // optional: true gives an empty configuration instead of an exception when the file is
            // missing; reload on change is not turned on, so later edits to the file are not seen.
            _configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile(SETTINGS_FILE_NAME, optional: true)
                .Build();
        }

        public string this[string key]
        {
            get => _configuration[key];
            // A value set here is kept in memory only and is not written back to the file.
            set => _configuration[key] = value;
        }

        public IConfigurationSection GetSection(string key) => _configuration.GetSection(key);

        public IEnumerable<IConfigurationSection> GetChildren() => _configuration.GetChildren();

        public IChangeToken GetReloadToken() => _configuration.GetReloadToken();
    }
}
