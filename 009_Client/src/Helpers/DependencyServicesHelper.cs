/*
 * Builds the client's dependency-injection container and keeps it in the static Services property.
 * Register adds fixed singleton and transient services, sets a weak-reference default messenger,
 * adds every concrete IProvider class found in the "Client.Providers" assembly, then builds the
 * container. It then caches the providers by ProviderID, and the registered Func<string,
 * IProvider> factory reads that cache when it is called, so it only resolves after Register has
 * finished.
 */
using NLog;
using System.Reflection;
using Client.Providers.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Providers;
using DevExpress.Mvvm;
using IServiceProvider = System.IServiceProvider;

namespace Client.Helpers
{
    public static class DependencyServicesHelper
    {
        private static readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public static IServiceProvider Services { get; set; } = null;
        private static Dictionary<string, IProvider> _providers = new();
        public static IServiceProvider Register()
        {
            _logger.Info("Dependency Registration started.");
            var _services = new ServiceCollection();

            _services.AddSingleton<Bootstrapper>();
            _services.AddSingleton<Shared.WPF.Services.Interfaces.IThemeService, Shared.WPF.Services.ThemeService>();
            _services.AddSingleton<Microsoft.Extensions.Configuration.IConfiguration, Shared.WPF.Services.AppConfigurationService>();
            _services.AddSingleton<Shared.WPF.Services.Interfaces.IAppActivityService, Shared.WPF.Services.AppActivityService>();
            _services.AddSingleton<Shared.WPF.Services.Interfaces.IAutoUpdaterService, Shared.WPF.Services.AutoUpdaterService>();

            _services.AddSingleton<Client.Interfaces.ISettingService, Client.Services.Services.SettingService>();
                       
            _services.AddTransient<Shared.WPF.Services.Interfaces.ICustomMessageBoxService, Shared.WPF.Services.CustomMessageBoxService>();
            _services.AddTransient<Shared.WPF.Services.Interfaces.IAutoClosingMessageBoxService, Shared.WPF.Services.AutoClosingMessageBoxService>();
            _services.AddTransient<Shared.WPF.Services.Interfaces.INonModalMessageBoxService, Shared.WPF.Services.NonModalMessageBoxService>();

            // Weak references mean a subscription alone does not keep its recipient alive.
            DevExpress.Mvvm.Messenger.Default = new Messenger(true, ActionReferenceType.WeakReference);

            RegisterRequiredProviders(_services);
            Services = _services.BuildServiceProvider();
            // Resolving all IProvider registrations creates every provider singleton here;
            // ToDictionary throws if two providers report the same ProviderID.
            _providers = Services.GetServices<IProvider>().ToDictionary(provider => provider.ProviderID);
            _logger.Info("Dependency Registration finished.");
            return Services;
        }

        private static void RegisterRequiredProviders(IServiceCollection services)
        {
            var AllRegisteredProviders = Assembly.Load("Client.Providers")
                                                 .GetTypes()
                                                 .Where(t => t != null && t.IsClass && !t.IsAbstract &&
                                                             t.GetInterfaces().Contains(typeof(IProvider)))
                                                            .ToList();

            foreach (var registeredProvider in AllRegisteredProviders)
            {
                // Every type is registered under the same IProvider service, so GetServices
                // returns one instance of each.
                services.AddSingleton(typeof(IProvider), registeredProvider);
            }

            services.AddSingleton<Func<string, IProvider>>(
            provider =>
                 {
                    // The lambda reads the static field when invoked; an unknown id throws
                    // KeyNotFoundException.
                    return providerId => _providers[providerId];
                });
        }
    }
}
