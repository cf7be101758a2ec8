/*
 * Hosts a Chromium browser in a themed WPF window that loads a chart web page from the web server
 * endpoint, pushes chart setting changes into the page by calling named page script functions, and
 * keeps the chart's symbol, layout and color link. The constructor initializes CEF once per
 * process, builds the browser and its request handler, and registers a JScriptManager for page
 * script under the name "InitialDataCallBack". Navigation starts only once the browser is both
 * initialized and loaded: either the initialization handler or the Loaded handler calls AfterLoad,
 * which also reloads after a backup endpoint switch or a state restore. GetState and SetState save
 * and restore the window and its registered children. Choosing a link color subscribes to
 * throttled symbol updates from LinkedWindowManager and loads each new symbol into the chart.
 */
using CefSharp;
using CefSharp.Core;
using CefSharp.Wpf;
using Client.Communication;
using Client.Communication.Configurations;
using Client.Global.Extensions;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DynamicData;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for ChartWindow.xaml
    /// </summary>
    public partial class ChartWindow : DevExpress.Xpf.Core.ThemedWindow, IStateInfoHolder, IManageState
    {
        #region Fields
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ReportLogger");
        private ChromiumWebBrowser browser;
        private Dictionary<string, string> _localstorage;
        private bool _isChanged;
        /// <summary>
        /// Shared with the page script: holds the chart's current symbol, layout, link color, open
        /// orders and positions. It is created in the constructor, so GetState and SetState rely on
        /// the constructor having run.
        /// </summary>
        private JScriptManager manager;
        /// <summary>
        /// Hex color text from the color popup; "#00FFFFFF" stands for no link. Copied into
        /// manager.selectedColor whenever it changes and saved under "SymbolLinkedColor".
        /// </summary>
        private string selectedColor { get; set; }
        public Color SavedSymbolLinkedColor { get; set; }
        /// <summary>
        /// Replaced by each SubscribeForLinked call and disposed when unlinking or when the window
        /// closes.
        /// </summary>
        private IDisposable linkedWindowSubscription;
        private IDisposable _symbolSubscription;
        /// <summary>
        /// SwitchEndPoint changes QueryEndPoint and precedence on this object in place, so later
        /// AfterLoad calls navigate to the backup address.
        /// </summary>
        private HttpEndpointConfiguration webServerEndpoint;
        public string Name { get; set; }
        public string ReferenceId { get; set; }
        /// <summary>
        /// Symbol the page is opened with; AfterLoad puts it in the query string when it is not
        /// empty.
        /// </summary>
        public string Symbol = "";
        /// <summary>
        /// Children added through RegisterState; their states are nested in this window's state
        /// under each child's Name.
        /// </summary>
        public List<IStateInfoHolder> ChildList = new List<IStateInfoHolder>();
        public virtual ChartSettings ChartSettings { get; set; }
        public IDispatcherService DispatcherService => dispatcherService;
        public IMessageBoxService MessageBoxService => msgBoxService;
        public INotificationService NotificationsService => NotificationService;
        #endregion

        #region Constructors
        /// <summary>
        /// Private: windows are made through Instance, which passes an empty symbol, so the base
        /// page loads unless SetState or LoadSymbol supplies one.
        /// </summary>
        private ChartWindow(string symbol)
        {
            Name = "ChartWindow";
            this.InitializeComponent();

            _logger.Info("{Class} : {Method}, Initializing Chart window.", nameof(ChartWindow), nameof(ChartWindow));
            CefSettings settings = new CefSettings();

            CefSharp.CefSharpSettings.ConcurrentTaskExecution = true;
            settings.CachePath = AppDomain.CurrentDomain.BaseDirectory + "\\Chartsettings";

            settings.BrowserSubprocessPath = AppDomain.CurrentDomain.BaseDirectory + "\\CefSharp.BrowserSubprocess.exe";
            settings.LogFile = $"OMSLogs\\Chartlog-{DateTime.Now:dd-MM-yyyy}.log";
            settings.LogSeverity = LogSeverity.Default;

            // Cef.Initialize runs only for the first window in the process; later windows reuse
            // those settings, and the settings built above go unused.
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings);
            }

            // The "as" cast yields null for an endpoint that is not an HttpEndpointConfiguration;
            // Instance checks this before constructing.
            webServerEndpoint = EndPointManager.Instance.GetHttpEndPoint(EndPointManager.HttpCommunications.WebServer.ToString()) as HttpEndpointConfiguration;

            this.browser = new ChromiumWebBrowser();
            this.browser.MenuHandler = new CustomMenuHandler();

            var customRequestHandler = new CustomRequestHandler();
            // When the custom resource request handler raises its event, handlerHandle tries the
            // next backup endpoint and reloads.
            customRequestHandler.customResourceRequestHandler.handler += handlerHandle;
            browser.RequestHandler = customRequestHandler;

            // Navigation is started from this event rather than here, because the browser cannot
            // load a page before it is initialized.
            this.browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
            this.Closed += ChartWindow_Closed;

            this.MainLayout.Children.Add(this.browser);

            // Sets the BrowserSettings.LocalStorage to CefState.Enabled which will ensure
            // calling localStorage.setItem will always succeed returning true.
            var browserSettings = new BrowserSettings(autoPlayMedia: false)
            {
                LocalStorage = CefState.Enabled
            };

            // Sets the BrowserSettings instance used by the browser (not a child popup)
            browser.BrowserSettings = browserSettings;

            this.ChartSettings = Managers.Settings.Instance.ChartSettings;
            ChartSettings.PropertyChanged += ChartSettings_PropertyChanged;
            manager = new JScriptManager(msgBoxService, dispatcherService, this.browser, NotificationsService, ChartSettings, selectedColor);
            // Registered before any page is loaded so that page script can bind to the manager
            // from its first load.
            this.browser.JavascriptObjectRepository.Register("InitialDataCallBack", manager);
            InputBindings.AddRange(HotkeyManager.Instance.GetAppShortCuts());
            this.Symbol = symbol;
            // Keeps Symbol and the window title in step with symbol changes made inside the chart
            // page.
            manager.SymbolUpdatedEvent += AppendCompanyNameToTitle;
        }

        ~ChartWindow()
        {
            this.browser?.Dispose();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Builds a new window on every access; it is not a singleton. When the web server endpoint
        /// is missing or of another type, it shows an error box and returns null, so callers must
        /// check for null.
        /// </summary>
        public static ChartWindow Instance
        {
            get
            {
                if (!(EndPointManager.Instance.GetHttpEndPoint(EndPointManager.HttpCommunications.WebServer.ToString()) is HttpEndpointConfiguration))
                {
                    new CustomMessageBoxService().Show("Cannot open Charts. Unable to get Webserver Endpoint.", "Error Loading Endpoint", MessageBoxButton.OK,
                         MessageBoxImage.Error);
                    return null;
                }

                return new ChartWindow("");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no backup endpoint with the next precedence exists.
        /// </summary>
        private void handlerHandle(object sender, string e)
        {
            if (SwitchEndPoint(webServerEndpoint))
                AfterLoad();
        }

        /// <summary>
        /// Switches end point with next precedence backup end point , returns true on successfull else returns false
        /// </summary>
        /// <returns></returns>
        private bool SwitchEndPoint(HttpEndpointConfiguration requestConfig)
        {
            // Example: the current precedence is 1, so a backup with precedence 2 is looked for;
            // its address and precedence are copied onto requestConfig, so the next failure looks
            // for 3. The chain ends when no backup has the next number or when the match is not an
            // HttpEndpointConfiguration.
            if (requestConfig.backUpEndpoints != null)
            {
                HttpEndpointConfiguration newHttpConfiguration = requestConfig.backUpEndpoints.FirstOrDefault(x =>
                 x.precedence == requestConfig.precedence + 1) as HttpEndpointConfiguration;

                if (newHttpConfiguration == null)
                    return false;

                requestConfig.QueryEndPoint = newHttpConfiguration.QueryEndPoint;
                requestConfig.precedence = newHttpConfiguration.precedence;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches from the shared settings object so a closed window no longer reacts to setting
        /// changes.
        /// </summary>
        private void ChartWindow_Closed(object sender, EventArgs e)
        {
            ChartSettings.PropertyChanged -= ChartSettings_PropertyChanged;
        }

        /// <summary>
        /// Forwards a changed setting to the page by calling the matching page function with the
        /// current JSON from the settings singleton, then saves settings to the server. Changes are
        /// dropped when the browser is disposed or cannot run script yet, and unknown properties
        /// return without saving.
        /// </summary>
        private async void ChartSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            var setting = sender as ChartSettings;
            if (browser.IsDisposed)
                return;

            if (!browser.CanExecuteJavascriptInMainFrame)
                return;

            switch (e.PropertyName)
            {
                case nameof(ChartSettings.IntervalsJson):
                    browser.ExecuteScriptAsync("CIQ.UI.IntervalDialog.SaveInterval", Managers.Settings.Instance.ChartSettings.IntervalsJson);
                    break;
                case nameof(ChartSettings.ViewsJson):
                    browser.ExecuteScriptAsync("CIQ.UI.ViewDialog.SaveView", Managers.Settings.Instance.ChartSettings.ViewsJson);
                    break;
                case nameof(ChartSettings.ThemesJson):

                    string themes = "";

                    themes = Managers.Settings.Instance.ChartSettings.ThemesJson;

                    // A theme deletion arrives as ThemesJson text containing DELETE; the part
                    // after the first underscore is the theme name, e.g. "DELETE_Dark" gives
                    // "Dark". This path returns before the save step.
                    if (themes.Contains("DELETE"))
                    {
                        var themename = themes.Split('_')[1];
                        browser.ExecuteScriptAsync("CIQ.UI.ThemeDialog.DeleteTheme", themename);
                        return;
                    }
                    else
                        browser.ExecuteScriptAsync("CIQ.UI.ThemeDialog.SaveTheme", Managers.Settings.Instance.ChartSettings.ThemesJson);
                    break;
                // Turning orders off clears the manager's cached open orders and ends their
                // subscription; turning them on starts loading. The page is then reloaded so the
                // chart redraws with or without them.
                case nameof(ChartSettings.IsOrderAllowed):
                    if (!setting.IsOrderAllowed)
                    {
                        manager.OpenOrders.Clear();
                        manager.UnsubscribeDTORequest(QueryType.OpenOrders);
                    }
                    else
                        manager.StartLoadingOpenOrders();

                    browser.ExecuteScriptAsync("location.reload()");
                    break;
                case nameof(ChartSettings.IsPositionAllowed):
                    if (!setting.IsPositionAllowed)
                    {
                        manager.Positions.Clear();
                        manager.UnsubscribePosition(QueryType.EquityPositions);
                    }
                    else
                        manager.StartLoadingPosition();

                    browser.ExecuteScriptAsync("location.reload()");
                    break;
                default:
                    return;

            }

            // A failed save is reported through the dispatcher service.
            if (!await Managers.Settings.Instance.SaveSettingsAsync())
                DispatcherService.Invoke(() => MessageBoxService.ShowMessage("Settings could not be saved on server."));

        }

        [Obsolete("Obsolete")]
        public void RunJavascript(string script)
        {
            try
            {
                this.browser.GetMainFrame().ExecuteJavaScriptAsync(@script);
            }
            catch (Exception ex)
            {
                _logger.Warn("Chart Runjavascript :", ex);
            }
        }

        /// <summary>
        /// Wraps the expression in a function that returns it, e.g. "1+2" becomes "(function () {
        /// return 1+2;})();", then blocks the calling thread on task.Wait until evaluation finishes
        /// and returns the result value.
        /// </summary>
        public object RunEvaluateJavascript(string script)
        {
            var jsCode = @"(function () {
                                return " + script + ";})();";

            var task = this.browser.GetMainFrame().EvaluateScriptAsync(@jsCode);
            task.Wait();

            return task.Result.Result;
        }
        public string RunEvaluateJavascriptToString(string script)
        {
            var Result = RunEvaluateJavascript(script);
            return Result != null ? Result.ToString() : null;
        }

        /// <summary>
        /// The spread copies every localStorage key into a plain object, which comes back as a
        /// dictionary. Each value is turned into a string; any failure in that conversion makes the
        /// method return null.
        /// </summary>
        public Dictionary<string, string> GetAllLocalStorageVariables()
        {
            dynamic result = RunEvaluateJavascript("{ ...localStorage };");
            Dictionary<string, string> dictionary = null;

            try
            {
                dictionary = new Dictionary<string, object>(result)
                              .ToDictionary(k => k.Key, k => k.Value.ToString());
            }
            catch
            {
                return null;
            }

            return dictionary;

        }

        /// <summary>
        /// JsonConvert.SerializeObject turns the key into a quoted script string, e.g. chartLayout
        /// becomes getItem("chartLayout"). A missing key gives null.
        /// </summary>
        public string GetLocalStorageValue(string key)
        {

            return RunEvaluateJavascriptToString($"window.localStorage.getItem({JsonConvert.SerializeObject(key)});");
        }

        /// <summary>
        /// Key and value are both encoded as quoted script strings; the write is not awaited.
        /// </summary>
        public void SetLocalStorageVariable(string key, string value)
        {
            RunJavascript($"window.localStorage.setItem({JsonConvert.SerializeObject(key)}, {JsonConvert.SerializeObject(value)});");
        }

        public void ClearLocalStorage()
        {
        }

        public void RemoveLocalStorageKey(string key)
        {
            RunJavascript($"window.localStorage.removeItem({JsonConvert.SerializeObject(key)});");
        }

        /// <summary>
        /// Releases the quote subscription for Symbol, the company name and link subscriptions, the
        /// browser, and then the manager.
        /// </summary>
        private void ThemedWindow_Closed(object sender, EventArgs e)
        {
            Helper.UnSubscribeL1QuoteDataFromProvider(Symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            _symbolSubscription?.Dispose();
            linkedWindowSubscription?.Dispose();
            this.browser.Dispose();
            manager.Closing();
        }

        #region State Management Methods

        /// <summary>
        /// Records manager.Symbol, the symbol the chart currently shows, rather than the Symbol
        /// field. Each child's state is stored under the "Name" value from that child's own state,
        /// so a child whose name matches a top level key overwrites it.
        /// </summary>
        public ExpandoObject GetState()
        {
            var state = new ExpandoObject();

            state.AddOrUpdate("SymbolLinkedColor", selectedColor);
            state.AddOrUpdate("Symbol", manager.Symbol);
            state.AddOrUpdate("Name", Name);
            state.AddOrUpdate("Layout", manager?.Layout);
            state.AddOrUpdate("ReferenceId", ReferenceId);
            state.AddOrUpdate("Title", this.Title);
            foreach (var child in ChildList)
            {
                if (child != null)
                {
                    var savestates = child as IStateInfoHolder;
                    var stat = savestates.GetState();
                    var key = stat.GetValueOrDefault<string>("Name");
                    state.AddOrUpdate(key, stat);

                }

            }
            return state;
        }

        /// <summary>
        /// Layout is handed to the manager before any reload so the page can pick it up. Title
        /// falls back to "Charts" when none was saved.
        /// </summary>
        public void SetState(ExpandoObject state)
        {
            state.TryGetValue("Symbol", out this.Symbol);
            this.Name = state.GetValueOrDefault<string>("Name");
            this.Title = state.GetValueOrDefault<string>("Title") ?? "Charts";
            manager.Layout = state.GetValueOrDefault<string>("Layout");
            this.ReferenceId = state.GetValueOrDefault<string>("ReferenceId", "");


            _logger.Info("{Class} : {Method}, Chromium Browser IsbrowserInitialized:{IsBrowserInitialized} IsLoaded:{IsLoaded} IsInitialized:{IsInitialized}.", nameof(ChartWindow), "SetState", browser.IsBrowserInitialized, browser.IsLoading, browser.IsInitialized);
            // When the browser is already fully loaded the page is reloaded now with the restored
            // symbol; otherwise the load handlers navigate later with it.
            if (browser.IsBrowserInitialized && browser.IsLoaded && browser.IsInitialized)
            {
                AfterLoad();
            }

            var colorLink = state.GetValueOrDefault<string>("SymbolLinkedColor");

            // A saved color is converted to a Color for the popup and also kept as text for the
            // manager and later saves.
            if (!string.IsNullOrEmpty(colorLink))
            {

                SavedSymbolLinkedColor = (Color)ColorConverter.ConvertFromString(colorLink);
                selectedColor = colorLink;
                manager.selectedColor = selectedColor;
                colorLinkPopup.Color = SavedSymbolLinkedColor;
            }

            // Each child receives the sub-state stored under its Name; a child with no saved entry
            // gets the default value.
            foreach (var child in ChildList)
            {
                if (child != null)
                {
                    var savestates = child as IStateInfoHolder;
                    var statename = savestates.Name;
                    var stat = state.GetValueOrDefault<ExpandoObject>(statename);
                    savestates.SetState(stat);
                }

            }

        }


        /// <summary>
        /// If the control is already loaded, navigation starts now and this handler is removed;
        /// otherwise navigation waits for the Loaded event.
        /// </summary>
        private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.browser.IsLoaded)
            {
                this.browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
                _logger.Info("{Class} : {Method}, Chromium Browser IsbrowserInitialized:{IsBrowserInitialized} IsLoaded:{IsLoaded} IsInitialized:{IsInitialized}.", nameof(ChartWindow), nameof(Browser_IsBrowserInitializedChanged), browser.IsBrowserInitialized, browser.IsLoading, browser.IsInitialized);
                AfterLoad();
            }
            else
                this.browser.Loaded += Browser_Loaded;
        }

        /// <summary>
        /// Example: with Symbol "ABC" the page loads QueryEndPoint + "/?symbol=ABC"; with an empty
        /// Symbol it loads QueryEndPoint as is.
        /// </summary>
        private void AfterLoad()
        {
            ClearLocalStorage();
            if (!string.IsNullOrEmpty(Symbol))

                browser.Load(webServerEndpoint.QueryEndPoint + "/?symbol=" + Symbol);

            else
                browser.Load(webServerEndpoint.QueryEndPoint);
        }

        /// <summary>
        /// One-shot handler: it navigates, then, on the CEF UI thread, uses DevTools calls to turn
        /// off the network cache and clear the browser cache so the chart files are fetched again.
        /// </summary>
        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            this.browser.Loaded -= Browser_Loaded;
            AfterLoad();

            Cef.UIThreadTaskFactory.StartNew(delegate
            {

                var chromiumBrowser = this.browser;
                var requestContext = chromiumBrowser.GetBrowserHost();
                requestContext.ExecuteDevToolsMethod(0, "Network.setCacheDisabled", new Dictionary<string, object>(){
                { "cacheDisabled", true }});
                requestContext.ExecuteDevToolsMethod(0, "Network.clearBrowserCache");
            });

        }

        /// <summary>
        /// A child must be registered before GetState or SetState is called for its state to be
        /// included.
        /// </summary>
        public void RegisterState(IStateInfoHolder child)
        {
            this.ChildList.Add(child);
        }

        /// <summary>
        /// "#00FFFFFF" means no link: the current link is dropped and no new subscription is made.
        /// </summary>
        private void PopupColorEdit_ColorChanged(object sender, RoutedEventArgs e)
        {
            var colorPopup = e.Source as DevExpress.Xpf.Editors.PopupColorEdit;
            if (colorPopup.Text == "#00FFFFFF")//none
            {
                this.UnSubscribeForLinked();
                selectedColor = colorPopup.Text;
                manager.selectedColor = selectedColor;
                return;
            }

            // Unlinking must happen before selectedColor is overwritten, because
            // UnSubscribeForLinked reads the old color to find the link to drop.
            if (colorPopup.Text != this.selectedColor)
            {
                this.UnSubscribeForLinked();
            }

            selectedColor = colorPopup.Text;
            manager.selectedColor = selectedColor;
            LinkedWindowManager.Instance.CheckLinkSubscribeWindowConditions(this.selectedColor, manager.Symbol);
            SubscribeForLinked(colorPopup.Text);
            _logger.Info("{Class} : {Method}, Link Chart window with color code {Source}.", nameof(ChartWindow), nameof(PopupColorEdit_ColorChanged), colorPopup.Text);
        }

        /// <summary>
        /// Throttle lets through an update only after 500 ms without another; DistinctUntilChanged
        /// drops an update equal to the previous one; results are handled on the dispatcher. A
        /// "Default" symbol or the symbol already shown is ignored, and any other symbol is loaded
        /// into the chart in place without reloading the page.
        /// </summary>
        private void SubscribeForLinked(string color)
        {
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).Throttle(TimeSpan.FromMilliseconds(500))
                                        .DistinctUntilChanged()
                                        .ObserveOnDispatcher()
                                        .Subscribe(updates =>
                                        {
                                            if (updates != null)
                                            {
                                                if (updates.GetValueOrDefault<string>("Symbol") != "Default")
                                                {
                                                    var Symbol = updates.GetValueOrDefault<string>("Symbol");
                                                    if (Symbol == manager.Symbol)
                                                        return;
                                                    RunJavascript("stxx.loadChart(" + JsonConvert.SerializeObject(Symbol) + ")");
                                                }

                                            }

                                        });
        }

        /// <summary>
        /// Symbol is stored even when script cannot run yet, so the next AfterLoad opens the page
        /// on it.
        /// </summary>
        public void LoadSymbol(string Symbol)
        {
            this.Symbol = Symbol;
            if (browser.IsDisposed)
                return;

            if (!browser.CanExecuteJavascriptInMainFrame)
                return;

            RunJavascript("stxx.loadChart(" + JsonConvert.SerializeObject(Symbol) + ")");
        }

        /// <summary>
        /// With no color selected there is no link to undo.
        /// </summary>
        private void UnSubscribeForLinked()
        {
            if (string.IsNullOrEmpty(this.selectedColor))
                return;

            linkedWindowSubscription?.Dispose();
            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(this.selectedColor);
            _logger.Info("{Class} : {Method}, Un-Link Chart window with color code {selectedColor}.", nameof(ChartWindow), nameof(UnSubscribeForLinked), selectedColor);
        }

        /// <summary>
        /// A blank symbol still clears Symbol but leaves the title unchanged. The previous lookup
        /// is disposed first so a late reply for an old symbol cannot set the title, and the title
        /// is set through Dispatcher.BeginInvoke because replies may arrive on another thread.
        /// </summary>
        private void AppendCompanyNameToTitle(string symbol)
        {
            Symbol = symbol;
            string companyName = string.Empty;
            if (string.IsNullOrWhiteSpace(symbol))
                return;

            _symbolSubscription?.Dispose();
            _symbolSubscription = Helper.GetMERDataFromProvider<IObservable<ExpandoObject>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted)
                                        .Subscribe(MERData =>
                                        {
                                            if (MERData == null)
                                                return;
                                            companyName = MERData.GetValueOrDefault<string>("Name");
                                            Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                if (!string.IsNullOrWhiteSpace(companyName))
                                                    Title = "Charts [" + companyName + "]";
                                                else
                                                    Title = "Charts";
                                            }));
                                    
                                        });
        }
        #endregion
        #endregion
    }
}
