/*
 * Drives client startup and shutdown. InitializeApplication sets up the config endpoint and theme,
 * shows the modal login window and, once it returns true, runs ProcessStartupInfo. That step loads
 * endpoints, providers, static data and settings behind a splash screen whose progress climbs to
 * 100, then restores the persisted workspace and starts the activity service. The main bar's
 * Closing event, a logout message from the Logon provider, the activity service's Shutdown event
 * and a static-data failure each end in InitiateApplicationShutdown, which saves state, optionally
 * sends a logout request, closes windows and unsubscribes streams. Failures in config or provider
 * setup call Environment.Exit(-1) instead.
 */
using Client.Interfaces;
using Shared.WPF.Services.Interfaces;
using Client.LibBO;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Providers.ServiceProviders;
using Client.Providers.Utilities;
using Client.UI;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using Client.LibBO.Transactional;
using NLog;
using System.Dynamic;
using Client.Communication;
using Client.Communication.EndPoints;
using Client.Communication.DTOs;
using System.Runtime;
using Client.Communication.ProtocolChannel;
using Client.Global.Extensions;
using OMSClientWindow = Client.UI.MainWindow;
using Shared.WPF.Services;
using System.Windows.Threading;
using Client.Communication.Configurations;
using Newtonsoft.Json;

namespace Client
{
    public class Bootstrapper
    {
        private readonly IThemeService _themeService;
        private readonly IAutoUpdaterService _clientUpdaterService;
        private readonly ICustomMessageBoxService _messageBoxService;
        private readonly IAutoClosingMessageBoxService _autoClosingMessageBoxService;
        private readonly IAppActivityService _appActivityService;
        private readonly IConfiguration _configuration;
        private readonly ISettingService _settingService;
        /// <summary>
        /// Factory that resolves a provider by its registration key; InitializeProviders calls it
        /// once per key.
        /// </summary>
        private readonly Func<string, IProvider> _provider;

        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Holds the continuous positions query so UnsubscribePositionProviderUpdates can build the
        /// matching unsubscribe request. It stays null if startup never reaches that step, and the
        /// unsubscribe is then skipped.
        /// </summary>
        private QueryRequest _parameter;

        public Bootstrapper(
            IThemeService themeService,
            IAutoUpdaterService clientUpdaterService,
            ICustomMessageBoxService messageBoxService,
            IAutoClosingMessageBoxService autoClosingMessageBoxService,
            IAppActivityService appActivityService,
            IConfiguration configuration,
            ISettingService settingService, 
            Func<string, IProvider> provider)
        {
            _themeService = themeService;
            _clientUpdaterService = clientUpdaterService;
            _messageBoxService = messageBoxService;
            _autoClosingMessageBoxService = autoClosingMessageBoxService;
            _appActivityService = appActivityService;
            _configuration = configuration;
            _settingService = settingService;
            _provider = provider;
        }

        public async Task InitializeApplication()
        {
            _logger.Info("--------INITIALIZING APPLICATION--------");

            FileProfileManager.Instance.Init(new[] { AppDomain.CurrentDomain.BaseDirectory }, new[] { "*.txt", "*.xaml" });
            // From here on, Dynamic LINQ parsing resolves custom types through this provider, so
            // it is set before any later parsing.
            System.Linq.Dynamic.Core.ParsingConfig.Default.CustomTypeProvider = new Helpers.MyCustomTypeProvider();
            // Runs before the theme and the login window; if the config provider cannot
            // initialize, the process exits here with code -1.
            InitializeConfigGatewayAndProvider();

            _themeService.ApplyTheme();

            _logger.Info("Initializing Login Window.");

            CheckAppAlreadyRunning();

            OMSClientWindow mw = new OMSClientWindow();

            // Any dialog result other than true (false or null) ends the process with exit code
            // -1, so the code below runs only after the login window reports true.
            if (mw.ShowDialog() != true)
            {
                _logger.Info("--------CLOSING OMS CLIENT--------");
                Environment.Exit(-1);
            }

            //Adding the ClientID in the NLogger to help identify the application instance in the multithreaded environment that was unique for every window.
            NLog.GlobalDiagnosticsContext.Set("ClientID", StaticData.Instance.OriginatingUserDesc + "@" + StaticData.Instance.BoothID);
            // Awaited, so the persisted workspace is restored only after the loading sequence in
            // ProcessStartupInfo has finished.
            await ProcessStartupInfo();
            ShowPersistedWindow();

            // The handler is attached before Init, so the Shutdown event already has a subscriber
            // when the service starts; ClientLogoutTimePeriod is cast to int for Init.
            _appActivityService.Shutdown += AppActivityServiceOnShutdown;
            _appActivityService.Init((int)StaticData.Instance.ClientLogoutTimePeriod);
            _logger.Info("App activity service started");
            _logger.Info("--------OMS CLIENT INITIALIZED SUCCESSFULLY--------");
        }

        private void AppActivityServiceOnShutdown(bool isSendLogoutRequest)
        {
            // The flag from the service decides whether a logout request is sent; the
            // application's current main window is left out of the window-closing loop.
            InitiateApplicationShutdown(isSendLogoutRequest, Application.Current.MainWindow);
        }

        private void CheckAppAlreadyRunning()
        {
            // Counts processes with this executable's process name, including this one, so a count
            // above 1 means another instance exists. The message is informational only, and
            // startup continues to the login window.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                CustomMessageBoxService service = new CustomMessageBoxService();
                service.ShowMessage("ixneVex is already running.", "Information", MessageButton.OK, MessageIcon.Information);
            }
        }

        private async Task ProcessStartupInfo()
        {
            _logger.Info("Initializing End Point.");
            // Runs before the update check, which reads the AutoUpdaterServer HTTP endpoint from
            // EndPointManager.
            InitializeEndPoints();

            // A missing setting gives null, which Convert.ToBoolean turns into false, so the
            // update check runs only when the setting reads true.
            if (Convert.ToBoolean(_configuration["IsAutoupdaterAllowed"]))
                await InitializeUpdater();

            // The splash screen is shown only after the optional update check; each step below
            // advances its progress, and it is closed at the end of this method.
            DXSplashScreen.Show<UI.DXSplashScreen.SplashScreen>();
            UpdateProgressBar(10);

            _logger.Info("Initializing Logon gateway providers");
            InitializeLogonGatewayAndProvider();
            UpdateProgressBar(20);

            _logger.Info("Initializing Providers");
            InitializeProviders();
            UpdateProgressBar(30);

            _logger.Info("Initializing Http Client");
            // Looks up the DocumentService provider, so it comes after InitializeProviders.
            await InitializeHttpClient();
            UpdateProgressBar(40);

            _logger.Info("Initializing Query Data");
            // Loads the query definitions from which the position and order steps below request
            // their continuous queries.
            InitializeQueryGenerator();
            UpdateProgressBar(50);

            _logger.Info("Initializing Static Data");
            // InitializeStaticData is awaited, so progress reaches 70 and later steps run only
            // after static data has finished loading or its failure path has run.
            await InitializeStaticData();            
            UpdateProgressBar(70);

            _logger.Info("Initializing Position Provider Updates");
            InitializePositionProviderUpdates();
            UpdateProgressBar(80);

            _logger.Info("Initializing Open Order Provider Updates");
            InitializeOpenOrderProviderUpdates();
            UpdateProgressBar(90);

            _logger.Info("Initializing Settings");
            await InitializeSettings();
            UpdateProgressBar(100);
            DXSplashScreen.Close();
        }

        private static void UpdateProgressBar(int progressValue)
        {
            // Reports the value against a maximum of 100 and also shows it as text; for example,
            // 40 becomes "40 %".
            DXSplashScreen.Progress(progressValue, 100);
            DXSplashScreen.SetState($"{progressValue} %");
        }

        private async Task InitializeUpdater()
        {
            var endpoint = (EndPointManager.Instance.GetHttpEndPoint("AutoUpdaterServer") as HttpEndpointConfiguration);
            // Builds <QueryEndPoint>/api/Version/GetVersion?UserName=<user>&Booth=<booth> from the
            // user and booth held in StaticData.
            var requestUri = $"{endpoint.QueryEndPoint}/api/Version/GetVersion?UserName={StaticData.Instance.OriginatingUserDesc}&Booth={StaticData.Instance.BoothID}";

            await _clientUpdaterService.CheckForUpdatesAsync(requestUri);
        }

        private void InitializeConfigGatewayAndProvider()
        {
            QueryEndPointConfiguration endpointConfig = new QueryEndPointConfiguration();
            // ConfigServer holds one or more URLs separated by |. A missing setting leaves the
            // list null, so only the channel and the 20-second timeout are set on the endpoint.
            var listConfigURL = _configuration["ConfigServer"]?.Split("|", StringSplitOptions.None);
            endpointConfig.ProtocolChannel = ProtoBufChannel.Instance;
            endpointConfig.QueyTimeout = TimeSpan.FromSeconds(20);
            
            int precedence = 0;
            if (listConfigURL != null)
            {
                // The first entry becomes the primary endpoint with precedence 0, and each later
                // entry becomes a backup whose precedence is its position. For example, "a|b|c"
                // gives primary a (0) and backups b (1) and c (2). An empty first entry leaves the
                // primary empty, because precedence is already 1 for the next item.
                foreach (var item in listConfigURL)
                {
                    if (string.IsNullOrEmpty(endpointConfig.QueryEndPoint) && (precedence == 0))
                    {
                        endpointConfig.QueryEndPoint = item;
                        endpointConfig.precedence = precedence;
                    }
                    else
                        endpointConfig.backUpEndpoints.Add(new QueryEndPointConfiguration()
                        {
                            QueryEndPoint = item,
                            ProtocolChannel = ProtoBufChannel.Instance,
                            QueyTimeout = TimeSpan.FromSeconds(20),
                            precedence = precedence
                        });

                    precedence++;

                }
            }

            _logger.Info("Initializing ConfigEndPoint");
            var configEndPoint = new QueryEndPoint<string, LogonRequestDTO, ResponseDTO>(endpointConfig);
            // The endpoint is started and registered under the key Config before the provider is
            // initialized against EndPointManager.
            configEndPoint.Run();
            EndPointManager.Instance.AddEndPoint("Config", configEndPoint);

            var configProvider = new ConfigServiceProvider();
            // A false result shows an error box and exits with code -1; the provider is added to
            // GlobalProvider only when initialization succeeds.
            if (!configProvider.Initialize(EndPointManager.Instance))
            {
                _messageBoxService.Show("Unable to Load Config server endpoint. Application cannot proceed.",
                    "Error Loading Endpoints",
                    MessageButton.OK, MessageIcon.Error, MessageResult.OK);
                Environment.Exit(-1);
            }

            GlobalProvider.Instance.AddProvider(configProvider);
            
            _logger.Info("Initializing ConfigProvider");
        }

        private void InitializeLogonGatewayAndProvider()
        {
            // The Logon provider is looked up at this point. If nothing is registered under that
            // key yet, the null-conditional skips the subscription and no logout messages are
            // handled.
            var logonProvider = GlobalProvider.Instance.GetProvider("Logon") as LogonServiceProvider;
            logonProvider?.pull().Subscribe(updates =>
            {
                _logger.Info("{Class} : {Method}, Auto Logout Call received.", nameof(Bootstrapper), nameof(InitializeLogonGatewayAndProvider));
                var message = updates.Reason;
                // Updates with an empty reason are only logged. A non-empty reason is handled
                // through Dispatcher.Invoke, because the message box and the shutdown touch WPF
                // objects owned by the UI thread.
                if (!string.IsNullOrEmpty(message))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _autoClosingMessageBoxService.Show(message, "Logout", MessageButton.OK, MessageResult.OK);
                        // Passes false, so no logout request is sent for this logout.
                        InitiateApplicationShutdown(false, Application.Current.MainWindow);
                    });
                }
            });

            _logger.Info("Subscribed LogonProvider for logout message");
        }

        private void InitializeProviders()
        {
            try
            {
                // Each key is resolved through the injected factory. An exception from any
                // resolution or from loading goes to the catch below and exits without a message
                // box.
                var providers = new List<Client.Providers.Interfaces.IProvider>()
                {
                    _provider.Invoke("L2DataProvider"),
                    _provider.Invoke("BuyingPowerProvider"),
                    _provider.Invoke("EtbHtb"),
                    _provider.Invoke("Executions"),
                    _provider.Invoke("Locates"),
                    _provider.Invoke("MktProvider"),
                    _provider.Invoke("MktL1Provider"),
                    _provider.Invoke("MktRankingProvider"),
                    _provider.Invoke("OHLCDataProvider"),
                    _provider.Invoke("OptMktL1Provider"),
                    _provider.Invoke("OptMktProvider"),
                    _provider.Invoke("OptionMarketWindowDataProvider"),
                    _provider.Invoke("OrderAuditTrail"),
                    _provider.Invoke("Orders"),
                    _provider.Invoke("PositionsWithMktData"),
                    _provider.Invoke("PositionTrails"),
                    _provider.Invoke("Positions"),
                    _provider.Invoke("StaticData"),
                    _provider.Invoke("TimeAndSalesProvider"),
                    _provider.Invoke("Config"),
                    _provider.Invoke("DocumentService"),
                    _provider.Invoke("Logon"),
                    _provider.Invoke("OrderExec"),
                    _provider.Invoke("PositionService"),
                    _provider.Invoke("SettingService"),
                    _provider.Invoke("FeeAndCommissionService"),
                    _provider.Invoke("MERDataProvider"),
                    _provider.Invoke("OptionsChainDataProvider"),
                    _provider.Invoke("PlanDetailsService"),
                    _provider.Invoke("SimMktProvider"),
                    _provider.Invoke("SimTimeAndSalesProvider"),
                    _provider.Invoke("SymbolDataProvider"),
                    _provider.Invoke("LegacyL2DataProvider"),
                    _provider.Invoke("MktBBO10DataProvider"),
                    _provider.Invoke("MktMakerDataProvider"),
                    _provider.Invoke("MktOrderBookProvider"),
                    _provider.Invoke("ExecutionProviderDTO"),
                    _provider.Invoke("LocateProviderDTO"),
                    _provider.Invoke("LocateSummaryProviderDTO"),
                    _provider.Invoke("OrderAuditTrailDTO"),
                    _provider.Invoke("OrderDataProviderDTO"),
                    _provider.Invoke("PositionsWithMktDataDTO"),
                    _provider.Invoke("PositionProviderDTO"),
                    _provider.Invoke("PositionTrailsDTO"),
                    _provider.Invoke("SymbolLookupProvider"),
                    _provider.Invoke("MarketHolidaysProvider"),
                    _provider.Invoke("ArchiveDataProvider")
                };

                // When LoadAllProviders reports failure, the splash window is hidden before the
                // modal error box is shown, and the process then exits with code -1.
                if (!GlobalProvider.Instance.LoadAllProviders(providers))
                {
                    DXSplashScreen.CallSplashScreenMethod((Window x) => { x.Hide(); });

                    _messageBoxService.Show("Unable to get Endpoints from server. Application cannot proceed.",
                        "Error Loading Endpoints",
                        MessageButton.OK, MessageIcon.Error, MessageResult.OK);
                    Environment.Exit(-1);
                }

            }
            catch (Exception ex)
            {
                // The error is only logged; the user sees no message before the process exits with
                // code -1.
                _logger.Error(ex, ex.Message);
                Environment.Exit(-1);
            }
        }

        private async Task InitializeStaticData()
        {
            StaticData staticData = StaticData.Instance;

            try
            {
                await staticData.LoadAllData();
            }
            catch (Exception)
            {
                _logger.Info("{Class} : {Method}, Unable to Load the static data completely. Application is shutting down.",
                    nameof(Bootstrapper), nameof(InitializeStaticData));

                DXSplashScreen.CallSplashScreenMethod((Window x) => { x.Hide(); });

                _messageBoxService.Show("Unable to Load the static data completely. Application cannot proceed.",
                    "Error Loading Static Data",
                    MessageButton.OK, MessageIcon.Error, MessageResult.OK);
                // Sends a logout request but skips saving the workspace, so the previously
                // persisted layout is kept. The shutdown is silent, which turns off error notices
                // for the EtbHtb unsubscription.
                InitiateApplicationShutdown(true, Application.Current.MainWindow, true, false);
            }
        }

        private void InitializeEndPoints()
        {
            //Environment Manager should be loaded before marketdata provider is initiatilized.
            EnvironmentManager.Instance.LoadAllEndPoints();
        }

        private Task InitializeHttpClient()
        {
            Client.Providers.Interfaces.IServiceProvider provider = GlobalProvider.Instance.GetProvider<Client.Providers.Interfaces.IServiceProvider>("DocumentService");

            // The request path is the ApplicationType setting, a backslash, then user@booth, i.e.
            // <ApplicationType>\<user>@<booth>.
            var requestUri = $"{_configuration["ApplicationType"]}\\{StaticData.Instance.OriginatingUserDesc}@{StaticData.Instance.BoothID}";

            // If SendData does not return a Task<ExpandoObject>, nothing is awaited and
            // AggrementsAccepted keeps its current value.
            var task = provider.SendData(requestUri) as Task<ExpandoObject>;
            if (task != null)
            {
                // The continuation runs even when the send faults. Reading t.Result then rethrows,
                // which faults the returned task, so the await in ProcessStartupInfo throws.
                return task.ContinueWith((t) =>
                {
                    StaticData.Instance.AggrementsAccepted = t.Result as ExpandoObject;
                    _logger.Info("Market Agreement Data: {MktAgreement}", JsonConvert.SerializeObject(t.Result));
                });
            }

            return Task.CompletedTask;
        }

        private void InitializeQueryGenerator()
        {
            UI.Data.QueryGenerator.Instance.LoadData();
        }

        private void InitializePositionProviderUpdates()
        {
            // The provider name and the query object both come from the inner query of the stored
            // request.
            _parameter = UI.Data.QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Positions);
            var queryObject = _parameter.QueryObject.InnerQuery.QueryObject;
            var positionDataProvider =
                GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(_parameter.QueryObject.InnerQuery.Provider);

            // A provider not registered under that name is skipped silently by the
            // null-conditional.
            positionDataProvider?.GetData<IObservableCache<Position, string>>(queryObject).Connect();
        }

        private void InitializeOpenOrderProviderUpdates()
        {
           // When the blotter window's pagination permission is visible, no continuous order
           // stream is opened here.
           if (PackageManager.Instance.WindowPermissionIsVisible("BlotterWindow", "AllowPaginationBlotter"))
           {
               return;
           }

            var parameter = UI.Data.QueryGenerator.Instance.GetContinousQueryRequest(QueryType.CombinedOrders);
            // Unlike the positions step, the provider name and query object are taken from the
            // outer request, not from its inner query.
            IStreamableDataProvider<QueryDetail> orderProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(parameter.Provider);
            orderProvider?.GetData<IObservableCache<Order, string>>(parameter.QueryObject).Connect();
        }

        private async Task InitializeSettings()
        {
            await UI.Managers.Settings.Instance.Reload(_settingService);
        }

        private void ShowPersistedWindow()
        {
            PersistenceManager persistenceManager = PersistenceManager.Instance;
            if (persistenceManager != null)
            {
                // The persisted theme is applied before the workspace is restored. Without a
                // persistence manager, the current theme stays and only the main bar is ensured.
                var themeName = persistenceManager.GetPersistedTheme("DefaultWorkspace");
                _themeService.ApplyTheme(themeName);

                persistenceManager.RestorePersistence("DefaultWorkspace");
            }
            ShowMainWindow();
        }

        private void ShowMainWindow()
        {
            Window mainWindow = null;
            // Iterates over a copy of the window list and touches each window through its own
            // Dispatcher, since a WPF window may only be accessed from the thread that owns it.
            foreach (var window in WindowManager.Instance.WindowInfoCollection.Select(x => x.Window).ToList())
            {
                window?.Dispatcher.Invoke(() =>
                {
                    if (window.Tag as string == "MainbarWindow")
                    {
                        mainWindow = window;
                        // Only the window tagged MainbarWindow gets the exit confirmation handler,
                        // while every restored window's dispatcher gets the shared
                        // unhandled-exception handler.
                        mainWindow.Closing += MainWindow_Closing;
                    }

                    window.Dispatcher.UnhandledException += UIHelper.Dispatcher_UnhandledException;
                });
            }

            // If no restored window carries the MainbarWindow tag, a new one is opened
            // non-modally, and the callback hooks its Closing event once the window is a
            // MainbarWindow instance.
            if (mainWindow == null)
            {
                WindowManager.Instance.ShowWindow(window =>
                {
                    if (window as MainbarWindow != null)
                    {
                        mainWindow = window;
                        window.Closing += MainWindow_Closing;
                    }

                }, "MainbarWindow", isDialog: false);
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _logger.Info("Close call event started");
            // Defaults to No; any answer other than Yes cancels the close and leaves the
            // application running.
            if (_messageBoxService.Show("Are you sure you want to Exit?", "Exit", MessageButton.YesNo, MessageIcon.Question, MessageResult.No) != MessageResult.Yes)
            {
                // prevent exit on close
                e.Cancel = true;
                _logger.Info("Close call event canceled");
                return;
            }

            // The closing window is passed as the main window, so the close loop below skips it.
            InitiateApplicationShutdown(true,sender as Window);
            _logger.Info("Close call event ended");
        }

        private void InitiateApplicationShutdown(bool allowAppToSendLogoutRequest, Window mainWindow, bool isSilentShutdown = false, bool updatePersistence = true)
        {
            _logger.Info("--------INITIATE APPLICATION SHUTDOWN--------");
            _appActivityService.Stop();
            _clientUpdaterService.InstallSilentlyDownloadedUpdates();

            //Save the user's profile last state
            if (updatePersistence)
            {
                // The workspace is saved while its windows are still open, before the loop below
                // closes them.
                UI.Managers.PersistenceManager.Instance?.SavePersistence("DefaultWorkspace");
            }
            // The last login is serialized on every shutdown, even when the workspace save is
            // skipped.
            ProfilePersistenceManager.Instance.SerializeLastLogin();

            //Logout client if it is allowed.
            if (allowAppToSendLogoutRequest)
            {
                LogoutRequest();
            }

            //Close all the opened windows except the main window
            foreach (var windowInfo in WindowManager.Instance.WindowInfoCollection.ToList())
            {
                var currentWindow = windowInfo?.Window;

                if (currentWindow != null && currentWindow != mainWindow && !currentWindow.Dispatcher.HasShutdownStarted)
                    currentWindow.Dispatcher.Invoke(() =>
                    {
                        // The confirmation handler is removed first, so closing a main bar window
                        // from here does not ask the user again.
                        currentWindow.Closing -= MainWindow_Closing;
                        currentWindow.Close();
                    });

            }

            //Unsubscribing the position provider updates
            UnsubscribePositionProviderUpdates();

            // A silent shutdown passes false, so errors from the EtbHtb unsubscription are not
            // reported.
            UnsubscribeEtbHtbProvider(!isSilentShutdown);


            _logger.Info("--------OMS IS SHUTDOWN--------");
            // NLog is flushed and shut down before the application exits, and nothing is logged
            // after this point.
            LogManager.Shutdown();
            // Exits with Environment.ExitCode, which is 0 unless something has set it.
            Application.Current.Shutdown(Environment.ExitCode);
        }

        public void LogoutRequest()
        {
            // Also called from App's unhandled-exception handler. It builds a ShutDown request for
            // the current user, booth and computer, with a new GUID query key on each call, and
            // sends it through the Logon provider.
            LogonRequestDTO requestDTO = new LogonRequestDTO
            {
                RequestType = "ShutDown",
                BoothID = StaticData.Instance.BoothID,
                UserName = StaticData.Instance.OriginatingUserDesc,
                ComputerIdentifier = StaticData.Instance.ComputerIdentifierUserDesc,
                QueryKey = Guid.NewGuid().ToString()
            };

            _logger.Info("Sending logout request to server");
            Helper.SendDatatoServiceProvider("Logon", requestDTO);
        }

        private void UnsubscribePositionProviderUpdates()
        {
            // This is null when InitializePositionProviderUpdates never ran, and in that case
            // nothing is unsubscribed.
            var queryStream = _parameter?.QueryObject;
            if (queryStream != null)
            {
                // The unsubscribe request is built from the stored query's type, and its provider
                // is looked up by the inner query's provider name.
                QueryRequest queryRequest = UI.Data.QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)queryStream.InnerQuery.QueryType);
                IStreamableDataProvider<QueryDetail> positionDataProvider =
                       GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(queryRequest.QueryObject.InnerQuery.Provider);
                positionDataProvider?.UnSubscribe(queryRequest.QueryObject.InnerQuery.QueryObject);
            }
        }

        private void UnsubscribeEtbHtbProvider(bool notifyUnsubscriptionErrors = true)
        {
            // The continuous ETBHTB query is built only to read its provider name and query type;
            // the unsubscribe query gets an empty second argument.
            var parameter = UI.Data.QueryGenerator.Instance.GetContinousQuery(UI.Data.QueryType.ETBHTB);
            var request = UI.Data.QueryGenerator.Instance.GetUnsubscribeQuery(parameter.GetValue<QueryType>("QueryType"), "");
            IStreamableDataProvider orderProvider =
                    GlobalProvider.Instance.GetProvider<IStreamableDataProvider>(parameter.GetValue<string>("Provider"));
            request.AddOrUpdate("NotifyErrors", notifyUnsubscriptionErrors);
            orderProvider?.UnSubscribe(request.GetValue<ExpandoObject>("QueryObject"));
        }
    }
}
