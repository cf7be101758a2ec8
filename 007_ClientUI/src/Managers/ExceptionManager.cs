/*
 * Recovers application windows after an exception. HandleException looks up the window's
 * WindowInfo and logs the failure. A window that is already closing only has its record dropped;
 * any other window goes to the reopen logic. Reopens are counted per ReferenceId against
 * ReTrialLimit. Under the limit, the user is asked whether to reopen, and the window is either
 * restored from a saved layout or shown again from its WindowInfo; at the limit it is closed with
 * an error message. The current exception type is kept in a field so the prompts shown later by
 * CloseWindow and TryReOpenWindow match the failure being handled.
 */
using Client.UI.Data;
using Client.UI.Services;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Client.UI.Managers
{
    public class ExceptionManager
    {
        private static ExceptionManager instance;

        /// <summary>
        /// Lazy singleton, created on first access; the public constructor still allows separate
        /// instances, each with its own counters.
        /// </summary>
        public static ExceptionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ExceptionManager();
                }

                return instance;
            }
        }

        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// When false, CanReOpenWindow rejects every id, so every exception on a known, open window
        /// ends in the close path with an OK-only message.
        /// </summary>
        public bool IsReOpenWindowOnException { get; set; } = true;

        /// <summary>
        /// Number of reopens done per ReferenceId, or -1 once the retries are used up; -1 fails
        /// CanReOpenWindow's range check, so that id is never reopened again, and nothing in this
        /// class removes entries.
        /// </summary>
        private Dictionary<string, int> WindowsReOpenCounter;
        /// <summary>
        /// Set by HandleExceptionToReOpen before it calls CloseWindow or TryReOpenWindow, which
        /// read it to choose the prompt text and buttons.
        /// </summary>
        private ExceptionType _ExceptionType;

        /// <summary>
        /// Workspace name used both to save a faulty window's persistence and to load it back when
        /// reopening.
        /// </summary>
        private string FaultyWindowsWorkSpace = "DefaultWorkspace";
        /// <summary>
        /// With 2, an id is reopened at most twice: its counter goes absent→1→2, and the third
        /// exception finds 2, which is not below the limit.
        /// </summary>
        private const int ReTrialLimit = 2;

        public ExceptionManager()
        {
            WindowsReOpenCounter = new Dictionary<string, int>();
        }

        /// <summary>
        /// Every path returns true, whether the window was reopened, closed or unknown.
        /// </summary>
        public bool HandleException(ExceptionType exceptionType, string windowId, string ExceptionMessage)
        {
            WindowInfo wInfo = WindowManager.Instance.GetWindowInfo(windowId);
            if (wInfo != null)
            {
                // A window that is closing is reclassified, so it is only removed from
                // WindowManager and never offered for reopening.
                if (wInfo.IsClosing)
                    exceptionType = ExceptionType.Exception_On_Window_Closing;

                // An empty or null message skips logging but the window is still handled.
                if (!String.IsNullOrEmpty(ExceptionMessage))
                    LogException(exceptionType, wInfo.WindowKey, windowId, ExceptionMessage);

                if (exceptionType == ExceptionType.Exception_On_Window_Closing)
                {
                    WindowManager.Instance.RemoveWindowInfo(wInfo.WindowId);
                    return true;
                }
                else
                {
                    return HandleExceptionToReOpen(exceptionType, wInfo);
                }
            }
            else
            {
                // An unknown window id is only logged; nothing is shown, closed or removed.
                _logger.Error("{Class} : {Method}, Window ({WindowId}) {ExceptionType} has raised: {ExceptionMessage}.", nameof(ExceptionManager), nameof(HandleException), windowId, exceptionType, ExceptionMessage);
            }
            return true;
        }

        private bool HandleExceptionToReOpen(ExceptionType Exceptiontype, WindowInfo winInfo, string ExceptionMessage = null)
        {
            bool bResult = false;
            // Stored before any prompt, because CloseWindow and TryReOpenWindow take their message
            // from this field rather than from a parameter.
            _ExceptionType = Exceptiontype;

            // For a single workspace key there may be multiple windows opened (by multiple users).
            // As Workspace is from a reference tempelate, we need to use that key to create counter for each of them.
            string sWindowKey = winInfo.ReferenceId;
            if (CanReOpenWindow(sWindowKey))
            {
                _logger.Info("{Class} : {Method}, {winInfo.WindowKey} ({winInfo.WindowId}) can be reopened.", nameof(ExceptionManager), nameof(HandleExceptionToReOpen), winInfo.WindowKey, winInfo.WindowId);

                bResult = TryReOpenWindow(winInfo);
            }
            else
            {
                _logger.Info("{Class} : {Method}, {winInfo.WindowKey} ({winInfo.WindowId}) cannot be reopned, as it exceeds the retry counter.", nameof(ExceptionManager), nameof(HandleExceptionToReOpen), winInfo.WindowKey, winInfo.WindowId);

                // Switching to Internal_Exception makes CloseWindow show an OK-only message
                // instead of offering a reopen.
                _ExceptionType = ExceptionType.Internal_Exception;

                if (winInfo.Window != null)
                {
                    CloseWindow(winInfo.Window, winInfo.WindowId, winInfo.WindowKey);
                }
                else
                {
                    // No window exists (it failed while being created), so the message is shown
                    // here and the allowed-window count in WindowManager is updated for its key.
                    var service = new CustomMessageBoxService();
                    service.Show(GetErrorMessage(ExceptionType.General_Exception) ?? string.Empty, winInfo.WindowKey, MessageBoxButton.OK, MessageBoxImage.Error);
                    WindowManager.Instance.UpdateAllowedWindowCounter(winInfo.IsByPassPackageRequirement, winInfo.WindowKey);
                }

                WindowManager.Instance.RemoveWindowInfo(winInfo.WindowId);
                bResult = true;
            }
            return bResult;
        }

        private bool CloseWindow(Window faultyWindow, string WindowId, string WindowKey)
        {
            bool bResult = false;

            if (faultyWindow != null)
            {
                // Dispatcher.Invoke runs the block synchronously on the window's own thread, so
                // the call waits for the user's answer and bResult set inside is visible at the
                // return.
                faultyWindow.Dispatcher.Invoke(new Action(() =>
                {
                    _logger.Info("{Class} : {Method}, Closing Window: {WindowKey} ({WindowId}) due to error.", nameof(ExceptionManager), nameof(CloseWindow), WindowKey, WindowId);

                    string titleCaption = string.IsNullOrEmpty(faultyWindow.Title)?
                     WindowKey : faultyWindow.Title;

                    var service = new CustomMessageBoxService();
                    // Internal and General exceptions get an OK-only box, leaving bResult false;
                    // other types get Yes/No, and only Yes returns true.
                    if (_ExceptionType == ExceptionType.Internal_Exception
                        || _ExceptionType == ExceptionType.General_Exception)
                    {
                        service.Show(GetErrorMessage(_ExceptionType) ?? string.Empty, titleCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        var result = service.Show(GetErrorMessage(_ExceptionType) ?? string.Empty, titleCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Yes)
                            bResult = true;
                    }

                    // The window is closed whatever the user answered; the return value only says
                    // whether to reopen it.
                    faultyWindow.Close();

                    _logger.Info("{Class} : {Method}, Window: {WindowKey} ({WindowId}) is closed successfully.", nameof(ExceptionManager), nameof(CloseWindow), WindowKey, WindowId);
                }));
            }
            return bResult;
        }

        private void LogException(ExceptionType Exceptiontype, string WindowKey, string windowId, string exception)
        {
            _logger.Info("{Class} : {Method},  Window: {WindowKey} ({WindowId}) raised {ExceptionType}.", nameof(ExceptionManager), nameof(LogException), WindowKey, windowId, Exceptiontype);
            _logger.Error("{Class} : {Method},  Window: {WindowKey} ({windowId}) Exception: {exception}.", nameof(ExceptionManager), nameof(LogException), WindowKey, windowId, exception);
        }

        /// <summary>
        /// Decides whether to reopen, asks the user, removes the old WindowInfo and either restores
        /// the saved layout or shows the window again. The counter is raised only when a reopen is
        /// attempted.
        /// </summary>
        private bool TryReOpenWindow(WindowInfo winInfo)
        {
            if (winInfo != null)
            {
                string sWindowKey = winInfo.ReferenceId;
                int retryCounter = 0;

                //Create/Get Retry Counter
                if (!WindowsReOpenCounter.ContainsKey(sWindowKey))
                {
                    // A ReferenceId seen for the first time starts at 0 reopens.
                    WindowsReOpenCounter.Add(sWindowKey, retryCounter);
                }
                else
                {
                    retryCounter = WindowsReOpenCounter[sWindowKey];
                }

                // True means go on to reopen; with a live window it becomes CloseWindow's result,
                // so General or Internal types never reopen here.
                bool bClosedWindow = true;
                var faultyWindow = winInfo.Window;

                WorkSpaces.WindowData wpersistance = null;
                //only for dispatcher exception, window will not be null
                if (faultyWindow != null)
                {
                    _logger.Info("{Class} : {Method},  Saving Persistence of Window: {winInfo.WindowKey} ({winInfo.WindowId}).", nameof(ExceptionManager), nameof(TryReOpenWindow), winInfo.WindowKey, winInfo.WindowId);
                    //Save Persisitence Information
                    wpersistance = PersistenceManager.Instance.SaveWindowPersistence(winInfo, FaultyWindowsWorkSpace, true);
                    //Close Window
                    bClosedWindow = CloseWindow(faultyWindow, winInfo.WindowId, winInfo.WindowKey);
                }
                else
                {
                    //Window is null means it is Exception raised during Window Generation
                    var service = new CustomMessageBoxService();
                    var result = service.Show(GetErrorMessage(_ExceptionType) ?? string.Empty, winInfo.WindowKey, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    // As in the limit-reached path, a window that was never created updates the
                    // allowed-window count before the decision is applied.
                    WindowManager.Instance.UpdateAllowedWindowCounter(winInfo.IsByPassPackageRequirement, winInfo.WindowKey);
                    if (result == MessageBoxResult.No)
                        bClosedWindow = false;
                }

                //Remove existing Window from WindowsManager as new window will we Generated into Stack with the windowkey in Case of successful 
                WindowManager.Instance.RemoveWindowInfo(winInfo.WindowId);

                if (!bClosedWindow)
                {
                    //In case user wants to close Window When there is exception while Window Generation
                    InvalidateReOpenCounter(sWindowKey);
                    return true;
                }

                // Example: counter 1 becomes 2 here, so the next exception for this ReferenceId
                // fails CanReOpenWindow.
                WindowsReOpenCounter[sWindowKey] = ++retryCounter;

                //Reopen Window
                if (wpersistance != null)
                {
                    _logger.Info("{Class} : {Method}, Loading Persistence and Trying Reopening Window : {WindowKey} ({WindowId}). Retry Counter:  ({RetryCounter}).", nameof(ExceptionManager), nameof(TryReOpenWindow), winInfo.WindowKey, winInfo.WindowId, retryCounter);

                    // The key is overwritten so the loaded window uses the current WindowKey
                    // rather than whatever the saved data held.
                    wpersistance.WindowKey = winInfo.WindowKey;
                    PersistenceManager.Instance.LoadPersistedWindow(wpersistance, FaultyWindowsWorkSpace);
                    _logger.Info("{Class} : {Method}, ReOpening Window: {WindowKey} for ({WindowId}) is Successful.", nameof(ExceptionManager), nameof(TryReOpenWindow), winInfo.WindowKey, winInfo.WindowId);

                    return true;
                }
                else
                {
                    _logger.Info("{Class} : {Method}, Trying Reopening Window: {WindowKey} ({WindowId}). Retry Counter:  ({RetryCounter}).", nameof(ExceptionManager), nameof(TryReOpenWindow), winInfo.WindowKey, winInfo.WindowId, retryCounter);

                    // Without saved persistence (window never created), the same WindowInfo is
                    // passed back to WindowManager to be shown again.
                    WindowManager.Instance.ShowWindow(winInfo);
                    _logger.Info("{Class} : {Method}, ReOpening Window: {WindowKey} for ({WindowId}) is Successful.", nameof(ExceptionManager), nameof(TryReOpenWindow), winInfo.WindowKey, winInfo.WindowId);

                    return true;
                }
            }
            else
            {
                _logger.Info("{Class} : {Method}, ReOpening Window: {WindowKey} for ({WindowId}) is Failed..", nameof(ExceptionManager), nameof(TryReOpenWindow), winInfo.WindowKey, winInfo.WindowId);
            }
            return true;
        }

        /// <summary>
        /// Dispatcher errors and generation errors get Yes/No questions; Internal gets a closing
        /// notice; General and any other type get the fallback text.
        /// </summary>
        private string GetErrorMessage(ExceptionType type)
        {
            if (type == ExceptionType.Dispatcher_UnhandledException)
            {
                return "Closing Window due to internal error. Do you want to Re-Open it?";
            }
            else if (type == ExceptionType.Exception_In_View_Generation || type == ExceptionType.Exception_In_Window_Generation)
            {
                return "Error in opening Window. Do you want to Re-try opening it?";
            }
            else if (type == ExceptionType.Internal_Exception)
            {
                return "Closing Window due to internal error.";
            }

            return "Unable to open window due to some internal error.";
        }

        //In case User Didn't choose to Close the whole application but tries Retrials.
        private bool CanReOpenWindow(string Id)
        {
            // An empty or null ReferenceId can never be reopened, so such windows always go to the
            // close path.
            if (!IsReOpenWindowOnException || string.IsNullOrEmpty(Id))
            {
                return false;
            }

            // Absent, 0 or 1 passes; 2 is marked -1 below and fails, and -1 fails the >= 0 check
            // from then on.
            if (!WindowsReOpenCounter.ContainsKey(Id)
                || (WindowsReOpenCounter.ContainsKey(Id) && (WindowsReOpenCounter[Id] >= 0 && WindowsReOpenCounter[Id] < ReTrialLimit)))
            {
                return true;
            }

            InvalidateReOpenCounter(Id);
            return false;
        }

        //In case the user Chooses to Reopen all, we don't have to Reopen it again and again.
        private void InvalidateReOpenCounter(string Id)
        {
            // Only counters at or above the limit are marked; a counter of -1 stays -1.
            if (WindowsReOpenCounter.ContainsKey(Id) && WindowsReOpenCounter[Id] >= ReTrialLimit)
            {
                WindowsReOpenCounter[Id] = -1;
            }
        }
    }
}
