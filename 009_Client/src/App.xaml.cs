/*
 * Starts the WPF client. The constructor hooks the process-wide unhandled-exception handler,
 * installs a weak-reference messenger, builds the service container and resolves the Bootstrapper
 * from it. OnStartup logs the version, applies DevExpress and shortcut settings, pins the working
 * directory, reads trade-data flags from the command line, and then hands control to the
 * Bootstrapper.
 */
using Client.Helpers;
using System;
using System.IO;
using System.Windows;
using NLog;
using System.Diagnostics.CodeAnalysis;
using Client.UI;
using Shared.WPF.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Shared.WPF.Services;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using ConfigServiceProvider = Client.Providers.ServiceProviders.ConfigServiceProvider;
using DevExpress.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.Xpf.Bars;
using Client.Communication;
using Client.Communication.Configurations;

namespace Client
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        private readonly Bootstrapper _bootstrapper;

        public static new App Current => (App)Application.Current;

        public IServiceProvider Services { get; } 

        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Replaces the default messenger with a thread-safe one that keeps weak references to
            // registered actions, so a registration does not by itself keep its recipient alive.
            DevExpress.Mvvm.Messenger.Default = new DevExpress.Mvvm.Messenger(true, DevExpress.Mvvm.ActionReferenceType.WeakReference);
            Services = DependencyServicesHelper.Register();
            // GetService returns null if Bootstrapper is not registered; the later uses of
            // _bootstrapper guard against that with the null-conditional operator.
            _bootstrapper = Services.GetService<Bootstrapper>();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _logger.Info("--------STARTING OMS CLIENT--------");
            _logger.Info("OMS Assembly Version : {Version}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

            ConfigureDevExpress();
            ConfigureAppDirectory();
            ConfigureTradeData(e.Args);

            // The task is discarded. Everything up to its first incomplete await, including the
            // modal login dialog, runs inside OnStartup, and exceptions stored in the task are not
            // rethrown here.
            _ = _bootstrapper?.InitializeApplication();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _logger.Info("--------EXITED OMS CLIENT--------");
            base.OnExit(e);
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void ConfigureAppDirectory()
        {
            string appPath = AppDomain.CurrentDomain.BaseDirectory;

            // set working directory
            Directory.SetCurrentDirectory(appPath);
            Environment.CurrentDirectory = appPath;
            _logger.Info("Current Directory = {baseDirectory}", appPath);
            _logger.Info("Base Directory = {baseDirectory}", appPath);
            _logger.Info("Environment Current Directory = {baseDirectory}", appPath);
        }

        private void ConfigureDevExpress()
        {
            ClearAutomationEventsHelper.ClearAutomationEvents();

            if (!ShellHelper.IsApplicationShortcutExist("IxneVex"))
            {
                ShellHelper.TryCreateShortcut("IxneVex".ToLower(), "IxneVex");
            }

            CompatibilitySettings.UseThemedMessageBoxInServices = false;
            ElementRegistrator.GlobalSkipUniquenessCheck = true;
        }

        private void ConfigureTradeData(string[] arguments)
        {
            // These flags are optional and positional. For example, the arguments "true false"
            // turn simulated market data on and buying-power loading off; Convert.ToBoolean
            // accepts only "true" or "false" in any letter case and throws FormatException on
            // other text.
            if (arguments.Length >= 1)
                Providers.Utilities.Helper.UseSimulatedMarketData = Convert.ToBoolean(arguments[0]);

            if (arguments.Length >= 2)
                Providers.Utilities.Helper.LoadBuyingPower = Convert.ToBoolean(arguments[1]);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Info("--------OMS CLIENT CLOSING DUE TO UNHANDLED ERRORS--------");
            _logger.Error("Unhandled Exception {ex}", e.ExceptionObject.ToString());

            // Saving state and logging out happen only when the runtime is about to end the
            // process; non-terminating exceptions are only logged.
            if (e.IsTerminating)
            {
                //Save the user's profile last state
                UI.Managers.PersistenceManager.Instance?.SavePersistence("DefaultWorkspace");
                UI.Managers.ProfilePersistenceManager.Instance.SerializeLastLogin();

                //Logout client if it is allowed.
                _bootstrapper?.LogoutRequest();

                _logger.Info("--------OMS CLIENT TERMINATED DUE TO ERRORS--------");
            }
        }
    }
}
