/*
 * Creates, shows, tracks and closes WPF windows for view models derived from WindowBase. A view
 * model's ViewName picks the window type, and each window is named ViewName plus "_" plus
 * UniqueIdentifier, the key used in OpenWindows. Show checks the package limit, then opens the
 * window as a dialog, on its own STA thread with its own dispatcher, or on the calling thread;
 * RestoreWindow does the same for previously saved names. Closing runs through OnClosing and
 * Close, which remove the entry and dispose the view model. ShutdownApplication saves persistence
 * before ending the application.
 */
using System;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Shared.WPF.Extensions;
using DevExpress.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.Xpf.Core;
using Application = System.Windows.Application;
using NLog;
using Shared.WPF.Services.Interfaces;

using System.Windows.Threading;
using Thread = System.Threading.Thread;
using Window = System.Windows.Window;

namespace Shared.WPF.Services
{
    public class WindowService : IWindowService
    {

        #region Fields
        private readonly IServiceProvider _serviceProvider;
        private readonly ICustomMessageBoxService _customMessageBoxService;
        private readonly IPersistenceService _persistenceService;
        private readonly List<Type> _windowTypesList;
        private readonly List<Type> _viewModelTypesList;
        /// <summary>
        /// Set when ShutdownApplication begins; it suppresses close confirmations and keeps a
        /// closing window from starting a second shutdown.
        /// </summary>
        private bool _isShutdownStarted;
        /// <summary>
        /// Set before a new window thread starts and cleared by that thread once its window is
        /// shown, cannot be shown, or fails to be created; while it is set, further ShowOnNewThread
        /// calls do nothing.
        /// </summary>
        private bool _isBusy;
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);


        /// <summary>
        /// Keyed by window Name, which is ViewName_UniqueIdentifier; windows created on their own
        /// threads add entries here too.
        /// </summary>
        public ConcurrentDictionary<string, Window> OpenWindows { get; }
        /// <summary>
        /// Names passed to RestoreWindow, counted against NumberOfWindowsAllowed while restoring;
        /// this class only adds entries.
        /// </summary>
        public List<string> RestoreWindows { get; }

        #endregion

        #region Constructors
        public WindowService(IServiceProvider serviceProvider, string viewsAssembly, string viewModelsAssembly)
        {
            _serviceProvider = serviceProvider;
            _customMessageBoxService = _serviceProvider.GetRequiredService<ICustomMessageBoxService>();
            _persistenceService = _serviceProvider.GetRequiredService<IPersistenceService>();
            OpenWindows = new ConcurrentDictionary<string, Window>();
            RestoreWindows = new List<string>();

            // Matching is by name suffix only, so any type ending in Window is a candidate;
            // GetWindowForViewModel later filters to concrete classes.
            _windowTypesList = Assembly.Load(viewsAssembly).GetTypes().Where(x => x.Name.EndsWith("Window")).ToList();

            // View model types are also found by suffix; GetViewModelForWindow then looks for
            // names that start with I.
            _viewModelTypesList = Assembly.Load(viewModelsAssembly).GetTypes().Where(x => x.Name.EndsWith("ViewModel"))
                .ToList();
        }

        #endregion

        private void RegisterWindowEvents(Window win)
        {
            win.Closing += OnClosing;
            win.StateChanged += OnStateChanged;
        }

        private void UnRegisterWindowEvents(Window win)
        {
            win.Closing -= OnClosing;
            win.StateChanged -= OnStateChanged;
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            var changedWindow = sender as Window;
            // Only a window whose view model sets DoOtherWindowsFollowState drives the others; its
            // new state is passed on as a string.
            if ((changedWindow?.DataContext as WindowBase)!.DoOtherWindowsFollowState)
            {
                UpdateOpenWindowsState(changedWindow.WindowState.ToString());
            }
        }

        public void UpdateOpenWindowsState(string state)
        {
            // Any state other than Minimized, including Maximized, maps to Normal.
            var stateToUpdate = state switch
            {
                "Minimized" => WindowState.Minimized,
                "Normal" => WindowState.Normal,
                _ => WindowState.Normal
            };
            foreach (var openWindow in OpenWindows)
            {
                // Each window may belong to a different thread, so the change runs on that
                // window's own dispatcher, and Invoke blocks until it is done.
                openWindow.Value.Dispatcher.Invoke(() =>
                {
                    // Windows whose view model sets DoOtherWindowsFollowState are left alone, so
                    // the leading window does not receive its own state back.
                    if (!(openWindow.Value.DataContext as WindowBase)!.DoOtherWindowsFollowState)
                    {
                        openWindow.Value.WindowState = stateToUpdate;
                        // Switching Topmost on and then off brings the window to the front without
                        // leaving it pinned above others.
                        openWindow.Value.Topmost = true;
                        openWindow.Value.Topmost = false;
                    }
                });
            }
        }

        public void RestoreWindow(string uniqueWinName)
        {
            // Saved names have the form ViewName_UniqueIdentifier, so the part before the first
            // underscore is the view name; for example "MainWindow_2" gives "MainWindow".
            var originalWinName = uniqueWinName.Split("_")[0];
            var viewModel = GetViewModelForWindow(originalWinName);
            if (viewModel is WindowBase baseWindow)
            {
                // The limit is checked against names already restored, not against OpenWindows.
                if (!CheckIsWindowAllowed(viewModel, RestoreWindows))
                {
                    _logger.Info("Window could not be opened. Package limit exceeded");
                    return;
                }
                // The name is recorded before the window is created, so it counts toward the limit
                // even if creation fails.
                RestoreWindows.Add(uniqueWinName);
                if (baseWindow.IsShowAsDialog)
                {
                    var newWindow = GetWindowForViewModel(viewModel);
                    if (newWindow != null)
                    {
                        // GetWindowForViewModel named the window from the view model's current
                        // identifier. The saved name replaces it, and the identifier is rebuilt
                        // from the text after ViewName_, so OpenWindows and persistence use the
                        // saved key.
                        newWindow.Name = uniqueWinName;
                        baseWindow.UniqueIdentifier = uniqueWinName.Replace(originalWinName + "_", "");
                        if (OpenWindows.TryAdd(newWindow.Name, newWindow))
                        {
                            RegisterWindowEvents(newWindow);
                            // Persistence is restored on Loaded, once the window's visual tree
                            // exists.
                            newWindow.Loaded += (_, _) =>
                            {
                                _persistenceService.RestoreWindowPersistence(newWindow);
                            };
                            newWindow.ShowDialog();
                        }
                    }

                    return;
                }
                if (baseWindow.ShowOnNewThread)
                {
                    // The window is created on the new thread because a WPF window belongs to the
                    // thread that creates it.
                    var t = new Thread(() =>
                    {
                        Window newWindow;
                        try
                        {
                            newWindow = GetWindowForViewModel(viewModel);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, ex.Message);
                            return;
                        }
                        if (newWindow != null)
                        {
                            newWindow.Name = uniqueWinName;
                            baseWindow.UniqueIdentifier = uniqueWinName.Replace(originalWinName + "_", "");
                            if (OpenWindows.TryAdd(newWindow.Name, newWindow))
                            {
                                RegisterWindowEvents(newWindow);
                                newWindow.Loaded += (_, _) =>
                                {
                                    _persistenceService.RestoreWindowPersistence(newWindow);
                                };
                                // Shutting down this thread's dispatcher on Closed ends
                                // Dispatcher.Run below and lets the thread finish.
                                newWindow.Closed += (_, _) =>
                                {
                                    newWindow.Dispatcher.InvokeShutdown();
                                };
                                newWindow.Show();
                                newWindow.Topmost = true;
                                newWindow.Topmost = false;
                                newWindow.Activate();
                                Thread.CurrentThread.Name = newWindow.Name;
                                // Runs the message loop for this thread until the dispatcher is
                                // shut down.
                                Dispatcher.Run();
                            }
                        }
                    });
                    // WPF windows need a single-threaded apartment; as a background thread it does
                    // not keep the process alive.
                    t.SetApartmentState(ApartmentState.STA);
                    t.IsBackground = true;
                    t.Start();
                    return;
                }
                var guiWin = GetWindowForViewModel(viewModel);
                if (guiWin != null)
                {
                    guiWin.Name = uniqueWinName;
                    baseWindow.UniqueIdentifier = uniqueWinName.Replace(originalWinName + "_", "");
                    if (OpenWindows.TryAdd(guiWin.Name, guiWin))
                    {
                        RegisterWindowEvents(guiWin);
                        guiWin.Loaded += (_, _) =>
                        {
                            _persistenceService.RestoreWindowPersistence(guiWin);
                        };
                        guiWin.Show();
                        guiWin.Topmost = true;
                        guiWin.Topmost = false;
                        guiWin.Activate();
                    }
                    guiWin.Activate();
                }
            }
        }

        /// <summary>
        /// Enforces IsSingleInstance. If a window with the same ViewName is already open, the new
        /// view model replaces the old one in that window and false is returned, so no second
        /// window opens.
        /// </summary>
        private bool CheckSingleInstance(object viewModel)
        {
            if (viewModel is WindowBase baseWindow && baseWindow.IsSingleInstance)
            {
                var alreadyOpenWin = OpenWindows.Keys.FirstOrDefault(x => x.Split("_")[0] == baseWindow.ViewName);
                if (alreadyOpenWin != null)
                {
                    var alreadyOpenedWin = OpenWindows[alreadyOpenWin];
                    alreadyOpenedWin.Dispatcher.Invoke(() =>
                    {
                        var alreadyOpenedViewModel = alreadyOpenedWin.DataContext as WindowBase;
                        // The new view model takes over the existing identifier, so
                        // GetUniqueWindowName still yields the key the window is stored under.
                        baseWindow.UniqueIdentifier = alreadyOpenedViewModel!.UniqueIdentifier;
                        (alreadyOpenedWin.DataContext as IDisposable)?.Dispose();
                        // The previous view model has just been disposed; assigning the new
                        // DataContext rebinds the window to it.
                        alreadyOpenedWin.DataContext = viewModel;
                        alreadyOpenedWin.Activate();
                    });
                    _logger.Info("An instance of this viewmodel {ViewName} is already opened.", baseWindow.ViewName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decision order: a window that is not allowed gives false, and an allowed window with a
        /// limit of 0 is unlimited. Otherwise the number of names in windowDictionary with the same
        /// ViewName must stay below the limit; for example, a limit of 2 with two open gives false.
        /// An object that is not a WindowBase passes.
        /// </summary>
        private bool CheckIsWindowAllowed(object viewModel, List<string> windowDictionary)
        {
            if (viewModel is WindowBase baseWindow)
            {
                if (baseWindow.IsWindowAllowed && baseWindow.NumberOfWindowsAllowed == 0)
                {
                    return true;
                }
                if (!baseWindow.IsWindowAllowed)
                {
                    return false;
                }
                if (windowDictionary.Where(x => x.Split("_")[0] == baseWindow.ViewName).Count() >=
                    baseWindow.NumberOfWindowsAllowed)
                {
                    return false;
                }
            }

            return true;
        }

        public bool? Show(object viewModel)
        {
            if (viewModel is WindowBase viewModelsWindow)
            {
                if (!CheckIsWindowAllowed(viewModel, OpenWindows.Keys.Select(x => x).ToList()))
                {
                    _logger.Info("Window could not be opened. Package limit exceeded");
                    // The message box is shown through the application dispatcher, whichever
                    // thread calls Show.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _customMessageBoxService.Show(
                            "Dear customer, your current package does not allow more windows to be opened. \nPlease email our support team to upgrade your package.",
                            "Upgrade Required",
                            DevExpress.Mvvm.MessageButton.OK, 
                            DevExpress.Mvvm.MessageIcon.Warning,
                            DevExpress.Mvvm.MessageResult.OK);
                    });
                    return false;
                }

                // Dialogs take precedence over ShowOnNewThread; only the dialog path can return a
                // dialog result or null.
                if (viewModelsWindow.IsShowAsDialog)
                    return ShowDialog(viewModel);

                if (viewModelsWindow.ShowOnNewThread)
                {
                    ShowOnNewThread(viewModel);
                    return true;
                }

                ShowOnGuiThread(viewModel);
                return true;
            }

            return false;
        }

        private bool? ShowDialog(object viewModel)
        {
            // The window is created before the single-instance check, so when a single-instance
            // view is already open, that window gets the new view model and this new window is
            // never shown.
            var win = GetWindowForViewModel(viewModel);

            if (win != null && CheckSingleInstance(viewModel) && OpenWindows.TryAdd(win.Name, win))
            {
                RegisterWindowEvents(win);
                // ShowDialog blocks until the dialog closes and returns its result; null means
                // nothing was shown.
                return win.ShowDialog();
            }

            return null;
        }

        private void ShowOnGuiThread(object viewModel)
        {
            var win = GetWindowForViewModel(viewModel);

            // TryAdd fails when a window with the same name is already tracked, and then nothing
            // is shown.
            if (win != null && CheckSingleInstance(viewModel) && OpenWindows.TryAdd(win.Name, win))
            {
                RegisterWindowEvents(win);
                win.Show();
                win.Topmost = true;
                win.Topmost = false;
                win.Activate();
            }
        }

        public void ShowOnNewThread(object viewModel)
        {
            try
            {
                // Same pattern as the thread branch of RestoreWindow, plus the single-instance
                // check; the thread body clears _isBusy after showing the window, when it cannot
                // be shown, or when creation throws.
                var t = new Thread(() =>
                {
                    Window newWindow;
                    try
                    {
                        newWindow = GetWindowForViewModel(viewModel);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                        _isBusy = false;
                        return;
                    }

                    if (newWindow != null && CheckSingleInstance(viewModel) && OpenWindows.TryAdd(newWindow.Name, newWindow))
                    {
                        RegisterWindowEvents(newWindow);
                        newWindow.Closed += (_, _) => { newWindow.Dispatcher.InvokeShutdown(); };
                        newWindow.Show();
                        newWindow.Topmost = true;
                        newWindow.Topmost = false;
                        newWindow.Activate();
                        Thread.CurrentThread.Name = newWindow.Name;
                        _isBusy = false;
                        // _isBusy is cleared before Dispatcher.Run, which blocks for the window's
                        // lifetime.
                        Dispatcher.Run();
                    }
                    else
                    {
                        _isBusy = false;
                    }
                });

                // While a previous window thread is still setting up, this request is dropped and
                // the thread built above is never started.
                if (!_isBusy)
                {
                    _isBusy = true;
                    t.SetApartmentState(ApartmentState.STA);
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                _isBusy = false;
            }
        }

        /// <summary>
        /// Handles a window's Closing event. When ConfirmBeforeClosing is set and no shutdown is
        /// running, it asks for confirmation and cancels the close unless the answer is Yes. It
        /// then hands over to Close with the event args.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            var win = (Window)sender;
            var viewModel = win.DataContext;
            if (viewModel is WindowBase baseWindow)
            {
                _logger.Info("Closing {ViewName} started.", baseWindow.ViewName);
                if (baseWindow.ConfirmBeforeClosing && !_isShutdownStarted)
                {
                    // Defaults to No, so the close is cancelled unless the message box returns
                    // Yes.
                    var resp = DevExpress.Mvvm.MessageResult.No;
                    
                    // Invoke blocks this window's thread until the user answers on the application
                    // dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        resp = _customMessageBoxService.Show(baseWindow.CloseConfirmationMessage, "Confirmation Required",
                            DevExpress.Mvvm.MessageButton.YesNo, DevExpress.Mvvm.MessageIcon.Warning, DevExpress.Mvvm.MessageResult.Yes);
                    });
                    if (resp != DevExpress.Mvvm.MessageResult.Yes)
                    {
                        cancelEventArgs.Cancel = true;
                        _logger.Info("Close canceled by the user for {ViewName}.", baseWindow.ViewName);
                        return;
                    }
                }
                // Passing the event args tells Close the window is already closing, so Close does
                // not call Close on it again.
                Close(viewModel, cancelEventArgs);
            }
        }

        /// <summary>
        /// For a view model marked OnClosedShutdownApp, when no shutdown is running, starts
        /// application shutdown. Otherwise it removes the window from OpenWindows, disposes the
        /// view model and unhooks events. The window is closed here only when no CancelEventArgs
        /// was passed.
        /// </summary>
        public void Close(object viewModel, CancelEventArgs cancelEventArgs = null)
        {
            if (viewModel is WindowBase win)
            {
                _logger.Info("Close called for {ViewName}.", win.ViewName);
                if (win.OnClosedShutdownApp && !_isShutdownStarted)
                {
                    _logger.Info("Closing {ViewName} wants to shutdown app.", win.ViewName);
                    ShutdownApplication();
                }
                else
                {
                    var w = DisposeWindow(viewModel);
                    if (w != null)
                    {
                        UnRegisterWindowEvents(w);
                        if (cancelEventArgs == null)
                        {
                            w.Close();
                        }
                    }
                }
                _logger.Info("Closed {ViewName}.", win.ViewName);
            }
        }

        private Window DisposeWindow(object viewModel)
        {
            if (viewModel is WindowBase viewModelsWindow)
            {
                _logger.Info("Disposing {ViewName} started.", viewModelsWindow.ViewName);
                // The key is rebuilt from the view model, so it must still carry the ViewName and
                // UniqueIdentifier the window was stored under; if TryRemove finds nothing,
                // nothing is disposed and null is returned.
                if (OpenWindows.TryRemove(GetUniqueWindowName(viewModel), out var win))
                {
                    (viewModel as IDisposable)?.Dispose();
                    _logger.Info("Disposed {ViewName}.", viewModelsWindow.ViewName);
                }

                return win;
            }

            return null;
        }

        /// <summary>
        /// Order matters. The flag is set first so closing windows skip confirmation and do not
        /// re-enter shutdown. Then the workspace is cleared and tabs are saved. Dialogs are saved
        /// and closed in a first pass and the remaining windows in a second. The workspace is saved
        /// last, and then the application shuts down.
        /// </summary>
        public void ShutdownApplication()
        {
            _isShutdownStarted = true;
            _logger.Info("Shutdown application started");
            _logger.Info("Clearing previous Workspace.");
            _persistenceService.CleanWorkspace();
            _logger.Info("Cleared previous Workspace.");
            var tabPersistenceService = _serviceProvider.GetRequiredService<ITabsPersistenceService>();
            tabPersistenceService.SaveWorkSpace();
            foreach (var window in OpenWindows)
            {
                window.Value.Dispatcher.Invoke(() =>
                {
                    if (window.Value.DataContext is WindowBase { IsShowAsDialog: true })
                    {
                        // Only persist window if it has been displayed i.e. Workmanager is not null
                        if (WorkspaceManager.GetWorkspaceManager(window.Value) is WorkspaceManager)
                        {
                            _persistenceService.SaveWindowPersistence(window.Value);
                            _logger.Info("Saved persistence for {Key}", window.Key);
                        }

                        // Closing raises Closing, which runs OnClosing and Close and removes the
                        // window from OpenWindows during this enumeration; ConcurrentDictionary
                        // enumeration tolerates that.
                        window.Value.Close();
                    }
                });
                
            }

            foreach (var window in OpenWindows)
            {
                window.Value.Dispatcher.Invoke(() =>
                {
                    if (window.Value.DataContext is WindowBase baseWindow)
                    {
                        if (WorkspaceManager.GetWorkspaceManager(window.Value) is WorkspaceManager)
                        {
                            _persistenceService.SaveWindowPersistence(window.Value);
                            _logger.Info("Saved persistence for {Key}", window.Key);
                        }
                        // Windows marked OnClosedShutdownApp are removed and unhooked here but not
                        // closed.
                        if (baseWindow.OnClosedShutdownApp)
                        {
                            var w = DisposeWindow(window.Value.DataContext);
                            if (w != null)
                            {
                                UnRegisterWindowEvents(w);
                            }
                        }
                        else
                        {
                            window.Value.Close();
                        }
                    }
                });
               
            }
            
            //Save persistence at last so that workspace can be saved, then and then only shutdow application
            _persistenceService.SaveWorkSpace();
            // Ends the application with exit code 1; when Application.Current is null no shutdown
            // call is made.
            Application.Current?.Shutdown(1);
            _logger.Info("---------Application shutdown completed.----------");
        }

        private string GetUniqueWindowName(object obj)
        {
            if (obj is WindowBase viewModelsWindow)
            {
                // Key format ViewName_UniqueIdentifier; for example ViewName "MainWindow" with
                // identifier "2" gives "MainWindow_2", and any object that is not a WindowBase
                // gives an empty string.
                return viewModelsWindow.ViewName + "_" + viewModelsWindow.UniqueIdentifier;
            }

            return "";
        }

        private Window GetWindowForViewModel(object viewModel)
        {
            if (viewModel is WindowBase viewModelsWindow)
            {
                // The first concrete class whose name equals ViewName exactly is used; no match
                // throws.
                var winType = _windowTypesList.FirstOrDefault(t =>
                    t != null && t.IsClass && !t.IsAbstract && t.Name == viewModelsWindow.ViewName);
                if (winType == null)
                    throw new InvalidOperationException("Unable to locate view for " + viewModel.GetType().FullName);
                
                // The window type needs a public parameterless constructor; the window is created
                // on the calling thread and belongs to it.
                var win = (Window)Activator.CreateInstance(winType);
                if (win != null)
                {
                    win.Name = GetUniqueWindowName(viewModel);
                    win.DataContext = viewModel;
                }

                return win;
            }

            return null;
        }

        /// <summary>
        /// Looks up the type named I + windowName + ViewModel, so "MainWindow" gives
        /// "IMainWindowViewModel", and resolves it from the service provider; a missing type or
        /// registration throws.
        /// </summary>
        public object GetViewModelForWindow(string windowName)
        {
            var viewModelType =
                _viewModelTypesList.FirstOrDefault(t => t.Name == "I" + windowName + "ViewModel");
            if (viewModelType == null)
                throw new InvalidOperationException("Unable to locate view model for " + windowName);

            return _serviceProvider.GetRequiredService(viewModelType);
        }
    }
}
