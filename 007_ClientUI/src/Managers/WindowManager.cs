/*
 * Creates, tracks and shows WPF windows by string key, either on the calling thread or on a
 * dedicated STA thread with its own dispatcher. A show request first passes the package check. It
 * then registers a WindowInfo under a fresh Guid id, maps the key to a Window, attaches window and
 * data context to that entry and raises WindowCreated, and only then sets the owner and displays
 * the window. Closing a window removes its entry and, unless the check was bypassed, notifies
 * PackageManager. The keyed WindowInfo collection is the state all paths share, and its adds and
 * removes lock on the collection itself.
 */
using Client.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Windows;
using Client.UI.Helpers;
using Client.UI.Interfaces;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

namespace Client.UI.Managers
{
    public class WindowManager : IWindowManager
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Backing field for Instance; it is created lazily on first read or replaced through the
        /// setter.
        /// </summary>
        private static WindowManager windowManager;

        /// <summary>
        /// Guards creation and replacement of the singleton, not the window collection.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Raised after a window is built and registered but before its owner is set or it is
        /// shown. It fires on the thread that built the window, which is the worker thread on the
        /// separate-thread path.
        /// </summary>
        public event EventHandler<WindowCreatedEventArgs> WindowCreated;

        #region Variable

        /// <summary>
        /// Entries are keyed by WindowId. One is added per accepted show request, and entries are
        /// removed from the window's Closed handlers.
        /// </summary>
        private ObservableKeyedCollection<string, WindowInfo> windowInfoCollection;

        public ObservableKeyedCollection<string, WindowInfo> WindowInfoCollection { get { return windowInfoCollection; } }

        #endregion

        #region Functions

        public WindowManager()
        {
            // The key selector makes WindowId the lookup key for Contains, the indexer and Remove.
            windowInfoCollection = new ObservableKeyedCollection<string, WindowInfo>(x => x.WindowId);
        }

        /// <summary>
        /// Double-checked locking: the unlocked null test skips the lock once an instance exists.
        /// The second test inside the lock stops two threads that both saw null from creating two
        /// managers. The setter ignores null, so the current instance stays.
        /// </summary>
        public static WindowManager Instance
        {
            get
            {
                if (windowManager == null)
                {
                    lock (_lock)
                    {
                        if (windowManager == null)
                        {
                            windowManager = new WindowManager();
                        }
                    }
                }
                return windowManager;
            }
            set
            {
                if (value != null)
                {
                    lock (_lock)
                    {
                        windowManager = value;
                    }
                }
            }
        }

        #region Create Window and Show window

        /// <summary>
        /// Returns false with windowInfo still null when the package check refuses the key. Returns
        /// false after CreateWindowInfo has run when the key maps to no window. Returns true with a
        /// registered entry that holds the window. Callers use windowInfo only on true.
        /// </summary>
        private bool TryGetWindow(string windowKey, out WindowInfo windowInfo, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false, string referenceId = "", bool showMessage = true)
        {
            windowInfo = null;
            Window window = null;

            // The check runs before any entry exists, so a refused key leaves the collection
            // untouched. Unless bypassed, PackageManager.WindowClosing is called for this key when
            // the window closes.
            if (!byPassPackageRequirement && !PackageManager.Instance.CheckIsWindowAllowedOrNotAndRegister(windowKey))
            {
                if (showMessage)
                {
                    new Services.CustomMessageBoxService().ShowMessage("Dear customer, your current package does not allow more windows to be opened. \nPlease email our support team to upgrade your package.", "Upgrade Required", MessageButton.OK, MessageIcon.Warning);
                }

                return false;
            }

            //Copied to overloaded ShowWindowOnSeparateThread if any code change in here.
            //Call CreateWindowInfo first, because it can set new WindowId in windowInfo, if referenceId if null or empty.
            windowInfo = CreateWindowInfo(windowKey, referenceId, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement);

            if (!TryGenerateWindow(windowKey, out window))
            {
                return false;
            }

            //Call AddUpdateWindow after TryGenerateWindow, because it requires Window control.
            AddUpdateWindow(windowInfo.WindowId, window);
            // Handlers run synchronously here, so they see the window before the private
            // ShowWindow applies the caller's data context or the owner is set.
            WindowCreated?.Invoke(this, new WindowCreatedEventArgs() { Window = window });

            return true;
        }

        /// <summary>
        /// Four keys are resolved here, two of them through the classes' Instance properties
        /// instead of new objects; every other key goes through GetWindow. Only windows that come
        /// from GetWindow get their key stored in Tag.
        /// </summary>
        private bool TryGenerateWindow(string windowKey, out Window window)
        {
            switch (windowKey)
            {
                case "ChartWindow":
                    window = ChartWindow.Instance;
                    break;

                case "mktTickerBorderlessWindow":
                    window = new mktTickerBorderlessWindow();
                    break;
                case "ChatWindow":
                    window = new ChatWindow();
                    break;
                case "ExchangeAgreementWindow":
                    window = ExchangeAgreementWindow.Instance;
                    break;
                default:
                    if (!GetWindow(windowKey, out window))
                    {
                        window = null;
                    }
                    break;
            }


            if (window == null)
            {
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// Tries its own table first, then the equity, options and complex tables in that order,
        /// stopping at the first match. For example, "OptionTicketWindow" misses the first two
        /// tables and is built by GetOptionsWindow. Every window returned from here has Tag set to
        /// the requested key.
        /// </summary>
        private bool GetWindow(string windowKey, out Window window)
        {
            switch (windowKey)
            {
                case "MainbarWindow":
                    window = new MainbarWindow();
                    break;
                case "SettingWindow":
                    window = new SettingWindow();
                    break;
                case "AboutWindow":
                    window = new AboutWindow();
                    break;
                case "ConfirmationPopupWindow":
                    window = new ConfirmationPopupWindow();
                    break;
                case "FilteredRecordsWindow":
                    window = new FilteredRecordsWindow();
                    break;
                case "FeeAndCommissionWindow":
                    window = new FeeAndCommissionWindow();
                    break;
                case "RankingWindow":
                    window = new RankingWindow();
                    break;
                case "OrderAuditTrailWindow":
                    window = new OrderAuditTrailWindow();
                    break;
                case "ModifyPositionWindow":
                    window = new ModifyPositionWindow();
                    break;
                case "AddHotKeysWindow":
                    window = new AddHotKeysWindow();
                    break;
                case "ServerClockWindow":
                    window = new ServerClockWindow();
                    break;
                case "PlanDetailsWindow":
                    window = new PlanDetailsWindow();
                    break;
                case "BuyingPowerWindow":
                    window = new BuyingPowerWindow();
                    break;
                case "mktTickerBorderlessWindow":
                    window = new mktTickerBorderlessWindow();
                    break;
                case "MktTickerSettingWindow":
                    window = new MktTickerSettingWindow();
                    break;
                case "LayoutCustomizationWindow":
                    window = new LayoutCustomizationWindow();
                    break;
                case "PortfolioSummaryWindow":
                    window = new PortfolioSummaryWindow();
                    break;
                default:
                    // Each helper sets window to null on a miss, so the out value is null when all
                    // three fail.
                    if (!GetEquityWindow(windowKey, out window) && !GetOptionsWindow(windowKey, out window) && !GetComplexWindow(windowKey, out window))
                    {
                        window = null;
                        return false;
                    }
                    break;
            }

            if (window != null)
            {
                window.Tag = windowKey;
            }
            return true;
        }

        /// <summary>
        /// Returns false with a null window on an unknown key, which lets GetWindow fall through to
        /// the next table.
        /// </summary>
        private bool GetEquityWindow(string windowKey, out Window window)
        {
            switch (windowKey)
            {
                case "TicketWindow":
                    window = new TicketWindow();
                    break;
                case "QuickEntryWindow":
                    window = new QuickEntryWindow();
                    break;
                case "BlotterWindow":
                    window = new BlotterWindow();
                    break;
                case "HistoricalOrdersWindow":
                    window = new HistoricalOrdersWindow();
                    break;
                case "UnknownAccountBlotterWindow":
                    window = new UnknownAccountBlotterWindow();
                    break;
                case "StockLocateWindow":
                    window = new StockLocateWindow();
                    break;
                case "PositionAuditTrailWindow":
                    window = new PositionAuditTrailWindow();
                    break;
                case "PositionScreen":
                    window = new PositionScreen();
                    break;
                case "PositionTickerWindow":
                    window = new PositionTickerWindow();
                    break;
                case "MktWatchWindow":
                    window = new MktWatchWindow();
                    break;
                case "LevelIIWindow":
                    window = new LevelIIWindow();
                    break;
                case "TnSWindow":
                    window = new TnSWindow();
                    break;
                default:
                    window = null;
                    return false;
            }

            return true;
        }

        private bool GetOptionsWindow(string windowKey, out Window window)
        {
            switch (windowKey)
            {
                case "OptionTicketWindow":
                    window = new OptionTicketWindow();
                    break;
                case "OptionsMarketWatchWindow":
                    window = new OptionsMarketWatchWindow();
                    break;
                case "BlotterOptionTradeWindow":
                    window = new BlotterOptionTradeWindow();
                    break;
                case "OptionPositionWindow":
                    window = new OptionPositionWindow();
                    break;
                default:
                    window = null;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Two keys build the same window type; Tag afterwards records whichever key was requested.
        /// </summary>
        private bool GetComplexWindow(string windowKey, out Window window)
        {
            switch (windowKey)
            {
                case "ComplexOrderTicketWindow":
                case "ComplexTicketWindow":
                    window = new ComplexOrderTicketWindow();
                    break;
                case "ComplexAuditTrailWindow":
                    window = new ComplexAuditTrailWindow();
                    break;
                default:
                    window = null;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the next overload with no window action and without reactivating an open window.
        /// </summary>
        public void ShowWindow(string windowKey, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false, string referenceId = "", bool showMessage = true, Window owner = null)
        {
            ShowWindow(null, windowKey, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement, referenceId, showMessage, owner);
        }

        /// <summary>
        /// Runs on the calling thread. It either reuses an open window or builds and registers a
        /// new one through TryGetWindow, then applies windowAction, sets the owner and shows the
        /// window. Failures while building go to ExceptionManager and nothing is shown. For a
        /// window shown with ShowDialog, the call returns only after it closes.
        /// </summary>
        public void ShowWindow(Action<Window> windowAction, string windowKey, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false, string referenceId = "", bool showMessage = true, Window owner = null, bool needToActivateIfAlreadyOpened = false)
        {
            WindowInfo windowInfo = null;
            // An open window of this key is brought to the front and given the action instead of a new one.
            if (needToActivateIfAlreadyOpened && windowInfoCollection.FirstOrDefault(x => x.WindowKey == windowKey)?.Window is Window openWindow)
            {
                openWindow.Activate();
                windowAction?.Invoke(openWindow);
                return;
            }
            try
            {
                // The null test also covers a true result without an entry. Refused and unknown
                // keys are logged at Info level and the call ends.
                if (!TryGetWindow(windowKey, out windowInfo, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement, referenceId, showMessage) || windowInfo == null)
                {
                    _logger.Info("{Class} : {Method}, {windowKey} : is not allowed or number of allowed windows has exceed.", nameof(WindowManager), nameof(ShowWindow), windowKey);

                    return;
                }
                // The action runs before the owner and the caller's data context are applied and
                // before the window appears, so it can configure the window first.
                if (windowAction != null)
                {
                    windowAction(windowInfo.Window);
                }
            }
            catch (Exception ex)
            {
                // windowInfo is still null if the failure happened before CreateWindowInfo
                // returned, so the reported id may be null.
                ExceptionManager.Instance.HandleException(ExceptionType.Exception_In_Window_Generation, windowInfo?.WindowId, ex.ToString());
                return;
            }

            if (windowInfo.Window is not null)
            {
                // Assigned even when owner is null, which clears any owner the window already had.
                windowInfo.Window.Owner = owner;
                ShowWindow(windowInfo, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement);
            }
        }

        public object ShowWindowOnSeparateThread(string windowKey, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false, string referenceId = "")
        {
            return ShowWindowOnSeparateThread(null, windowKey, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement, referenceId);
        }

        /// <summary>
        /// Builds and shows the window on a new STA thread that runs its own dispatcher loop until
        /// the window closes. The caller blocks until that thread has either built the window or
        /// failed. It then returns the window's DataContext, which may itself be null. It returns
        /// null when the key was refused or unknown or building threw.
        /// </summary>
        public object ShowWindowOnSeparateThread(Action<Window> windowAction, string windowKey, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false, string referenceId = "")
        {
            // Set on the refusal, success and exception paths, so WaitOne returns in each case; a
            // second Set after a late exception is harmless.
            ManualResetEvent manualReset = new ManualResetEvent(false);
            WindowInfo windowInfo = null;
            // Written by the worker before Set and read by the caller after WaitOne.
            Window window = null;

            Thread _t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    //Copied From ShowWindow function of this class.
                    if (!TryGetWindow(windowKey, out windowInfo, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement, referenceId) || windowInfo == null)
                    {
                        _logger.Info("{Class} : {Method}, {windowKey} : is not allowed or number of allowed windows has exceed.", nameof(WindowManager), nameof(ShowWindowOnSeparateThread), windowKey);
                        manualReset.Set();
                        return;
                    }
                    window = windowInfo.Window;
                    // Released before the action runs and the window is shown, so the caller is
                    // not held while a dialog stays open.
                    manualReset.Set();

                    if (window == null)
                    {
                        return;
                    }
                    if (windowAction != null)
                    {
                        windowAction(window);
                    }
                    // The worker thread takes the window's id as its name.
                    Thread.CurrentThread.Name = windowInfo.WindowId;
                    // Flags the entry as not running on the calling thread.
                    windowInfo.IsMainThreadWindow = false;
                    // Added before ShowWindow, because a dialog blocks in ShowWindow until it has
                    // already closed.
                    window.Closed += new EventHandler((sender2, e2) =>
                    {
                        // Disposes the view model if it is IDisposable, before the dispatcher is
                        // asked to stop.
                        if (window.DataContext is IDisposable)
                            ((IDisposable)window.DataContext).Dispose();

                        // Shutting down the dispatcher ends the Dispatcher.Run loop below, so the
                        // thread can return.
                        window.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

                        // The private ShowWindow hooks another Closed handler that also removes
                        // this id. RemoveWindowInfo tests Contains first, so whichever handler
                        // runs second does nothing.
                        RemoveWindowInfo(windowInfo.WindowId);
                    });
                    ShowWindow(windowInfo, dataContext, bShowNearMouse, isDialog, byPassPackageRequirement);

                    // After a dialog closes, the shutdown requested by its Closed handler may
                    // already have started, and then the loop is not run. For a modeless window,
                    // Show returned at once, and Run pumps messages until the Closed handler shuts
                    // the dispatcher down.
                    if (!window.Dispatcher.HasShutdownStarted)
                    {
                        System.Windows.Threading.Dispatcher.Run();
                    }
                }
                catch (Exception ex)
                {
                    // Releases the caller on failure too. window stays null unless the failure
                    // came after it was captured.
                    manualReset.Set();
                    ExceptionManager.Instance.HandleException(ExceptionType.Exception_In_Window_Generation, windowInfo?.WindowId, ex.ToString());
                }
            }));

            // A background thread does not keep the process alive, and WPF windows need an STA
            // thread.
            _t.IsBackground = true;
            _t.SetApartmentState(ApartmentState.STA);

            _t.Start();

            manualReset.WaitOne();

            if (window == null)
            {
                return null;
            }

            // The window belongs to the worker thread, so its DataContext is read through that
            // thread's dispatcher; Invoke blocks until the worker processes the call.
            return window.Dispatcher.Invoke(() =>
            {
                return window.DataContext;
            });
        }

        /// <summary>
        /// Applies the caller's data context only when one is given, so otherwise the window keeps
        /// its own view model. It then hooks close handling and shows the window on the current
        /// thread. bShowNearMouse takes precedence and passes isDialog on to ShowNearToMouse;
        /// otherwise isDialog picks ShowDialog, and the fallback is Show followed by Activate.
        /// </summary>
        private void ShowWindow(WindowInfo windowInfo, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false)
        {
            Window window = windowInfo.Window;
            if (dataContext != null)
            {
                window.DataContext = dataContext;
            }

            // Routes unhandled exceptions from this window's dispatcher to the shared UI handler;
            // on the separate-thread path that is the worker's dispatcher.
            window.Dispatcher.UnhandledException += UIHelper.Dispatcher_UnhandledException;

            try
            {
                window.Closing += new System.ComponentModel.CancelEventHandler((sender1, e1) =>
                {
                    // Marks the entry as closing as soon as Closing fires.
                    windowInfo.IsClosing = true;
                });
                // Removes the entry and notifies PackageManager. It uses the bypass flag this
                // window was opened with, so the call matches the check made in TryGetWindow.
                window.Closed += new EventHandler((sender2, e2) =>
                {
                    RemoveWindowInfo(windowInfo.WindowId);
                    UpdateAllowedWindowCounter(byPassPackageRequirement, windowInfo.WindowKey);
                });

                // CurrentDispatcher belongs to the calling thread, and Invoke from that thread
                // runs the delegate inline. So ShowDialog here blocks the caller until the dialog
                // closes.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (bShowNearMouse)
                    {
                        WindowExtensions.ShowNearToMouse(window, isDialog);
                    }
                    else if (isDialog)
                    {
                        window.ShowDialog();
                    }
                    else
                    {
                        window.Show();
                        window.Activate();
                    }
                }));
            }
            catch (Exception ex)
            {
                // Errors while hooking handlers or showing the window are reported with the
                // window's id.
                ExceptionManager.Instance.HandleException(ExceptionType.Exception_On_Show_Window, windowInfo.WindowId, ex.ToString());
            }
        }

        /// <summary>
        /// Calls PackageManager.WindowClosing for the key unless the window was opened with the
        /// bypass flag.
        /// </summary>
        public void UpdateAllowedWindowCounter(bool byPassPackageRequirement, string windowKey)
        {
            if (!byPassPackageRequirement)
            {
                PackageManager.Instance.WindowClosing(windowKey);
            }
        }

        /// <summary>
        /// Reopens a window from a stored WindowInfo. Five keys are shown on the calling thread and
        /// always report true. Every other key, including the ticker once it has a fresh view
        /// model, goes to a separate thread and reports true only when a non-null DataContext came
        /// back. Either way a new entry with a new WindowId is made, and ReferenceId is passed on
        /// so the new entry keeps it when non-empty.
        /// </summary>
        public bool ShowWindow(WindowInfo info)
        {
            switch (info.WindowKey)
            {
                case "MainbarWindow":
                case "ChartWindow":
                case "ChatWindow":
                case "ExchangeAgreementWindow":
                case "MktTickerSettingWindow":
                    ShowWindow(info.WindowKey, info.DataContext, info.IsShowNearMouse, info.IsDialog, info.IsByPassPackageRequirement, info.ReferenceId);
                    return true;
                case "mktTickerBorderlessWindow":
                    // Any saved context is replaced, so the ticker always starts from a new view
                    // model.
                    info.DataContext = ViewModelSource.Create(() => new mktTickerBorderlessWindowViewModel());
                    break;
                default:
                    break;
            }

            object obj = ShowWindowOnSeparateThread(info.WindowKey, info.DataContext, info.IsShowNearMouse, info.IsDialog, info.IsByPassPackageRequirement, info.ReferenceId);
            if (obj != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens a window tied to the given referenceId, never as a dialog and never bypassing the
        /// package check. The ticker gets a new view model on a separate thread, and four keys open
        /// on the calling thread with the given dataContext. Every other key opens on a separate
        /// thread with a null dataContext, so that window keeps whatever context it sets itself.
        /// </summary>
        public void ShowPersistWindow(Action<Window> windowAction, string windowKey, string referenceId, object dataContext = null, bool bShowNearMouse = false)
        {
            switch (windowKey)
            {
                case "mktTickerBorderlessWindow":
                    ShowWindowOnSeparateThread(windowAction, windowKey,
                        ViewModelSource.Create(() => new mktTickerBorderlessWindowViewModel()),
                        bShowNearMouse, false, false, referenceId);
                    break;
                case "MainbarWindow":
                case "ChartWindow":
                case "ChatWindow":
                case "ExchangeAgreementWindow":
                    ShowWindow(windowAction, windowKey, dataContext, bShowNearMouse, false, false, referenceId);
                    break;
                default:
                    ShowWindowOnSeparateThread(windowAction, windowKey, null, bShowNearMouse, false, false, referenceId);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Registers a new entry under a fresh Guid string and copies the request options onto it.
        /// An empty referenceId falls back to "Ref:" followed by the Guid text. AddUpdateWindow
        /// later pushes this ReferenceId into a view model that implements IManageState.
        /// </summary>
        private WindowInfo CreateWindowInfo(string windowKey, string referenceId, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false)
        {
            WindowInfo windowInfo;

            var newWindowId = $"{Guid.NewGuid()}";
            if (WindowInfoCollection.Contains(newWindowId))
            {
                windowInfo = WindowInfoCollection[newWindowId];
            }
            else
            {
                windowInfo = new WindowInfo();
                windowInfo.WindowId = newWindowId;
                // Adds lock on the collection, and removal does the same, so registration and
                // removal from different window threads do not interleave.
                lock (WindowInfoCollection)
                {
                    WindowInfoCollection.Add(windowInfo);
                }
            }

            windowInfo.WindowKey = windowKey;
            windowInfo.IsDialog = isDialog;
            windowInfo.IsShowNearMouse = bShowNearMouse;
            windowInfo.IsByPassPackageRequirement = byPassPackageRequirement;
            windowInfo.DataContext = dataContext;

            if (!string.IsNullOrEmpty(referenceId))
            {
                windowInfo.ReferenceId = referenceId;
            }
            else
            {
                windowInfo.ReferenceId = $"Ref:{newWindowId}"; //Temp assign Id
            }

            return windowInfo;
        }

        /// <summary>
        /// Attaches the generated window to the entry for windowId and creates the entry if it is
        /// missing. When no data context was supplied, the window's own one is recorded, so view
        /// models created by the window are tracked too. A view model that implements IManageState
        /// then receives the entry's ReferenceId; with an empty referenceId it gets "Ref:" plus the
        /// window id.
        /// </summary>
        private void AddUpdateWindow(string windowId, Window window)
        {
            var windowInfo = GetWindowInfo(windowId);

            if (windowInfo is null)
            {
                windowInfo = new WindowInfo();
                windowInfo.WindowId = windowId;
                windowInfo.ReferenceId = $"Ref:{windowId}"; //Temp assign Id, if ReferenceId is empty string
                lock (WindowInfoCollection)
                {
                    WindowInfoCollection.Add(windowInfo);
                }
            }

            windowInfo.Window = window;

            if (windowInfo.DataContext == null)
            {
                windowInfo.DataContext = window?.DataContext;
            }

            if (windowInfo.DataContext is IManageState)
            {
                ((IManageState)windowInfo.DataContext).ReferenceId = windowInfo.ReferenceId;
            }
        }

        /// <summary>
        /// Null, empty or unknown ids are ignored, so repeated calls for the same id are harmless;
        /// the test and the removal happen under one lock.
        /// </summary>
        public void RemoveWindowInfo(string windowId)
        {
            lock (WindowInfoCollection)
            {
                if (!string.IsNullOrEmpty(windowId) && WindowInfoCollection.Contains(windowId))
                {
                    WindowInfoCollection.Remove(windowId);
                }
            }
        }

        /// <summary>
        /// Returns null for a null, empty or unknown id instead of reaching the indexer.
        /// </summary>
        public WindowInfo GetWindowInfo(string windowId)
        {
            if (!string.IsNullOrEmpty(windowId) && WindowInfoCollection.Contains(windowId))
            {
                return WindowInfoCollection[windowId];
            }
            return null;
        }

        /// <summary>
        /// Returns the id of the first entry, in the collection's order, whose key matches ignoring
        /// case, or an empty string when none does.
        /// </summary>
        private string GetWindowId(string windowKey)
        {
            var windowInfo = windowInfoCollection.FirstOrDefault(x => x.WindowKey.Equals(windowKey, StringComparison.OrdinalIgnoreCase));
            if (windowInfo == null)
            {
                return string.Empty;
            }

            return windowInfo.WindowId;
        }

        /// <summary>
        /// Closes one window with the given key; if several are open, it closes the one GetWindowId
        /// finds first. An unknown key yields an empty id, so GetWindowInfo returns null and
        /// nothing happens. Closing fires the Closed handlers that remove the entry.
        /// </summary>
        public void CloseWindow(string windowKey)
        {
            string windowId = GetWindowId(windowKey);
            GetWindowInfo(windowId)?.Window.Close();
        }
        #endregion
    }
}
