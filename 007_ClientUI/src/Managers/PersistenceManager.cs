/*
 * Saves and restores window layouts and per-window state in named workspaces, with the index kept
 * in one XML file. Instance loads that index by deserializing the whole manager from
 * Persistance.xml under a booth and user folder, and the file stays exclusively open until a save
 * writes it back. SavePersistence deletes a workspace's old files, writes each window's layout XML
 * and state JSON on that window's dispatcher, records them in workSpaceData, then serializes the
 * manager. RestorePersistence reopens the recorded windows and applies layout and state once each
 * has loaded. Windows matching mainThreadWindows go first on both paths.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Client.Global.CustomCollections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Services;
using Client.UI.WorkSpaces;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;

namespace Client.UI.Managers
{
    public class PersistenceManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        private static readonly string DefaultWorkspaceName = "DefaultWorkspace";
        private static readonly object _lock = new object();
        private static PersistenceManager persistenceManager;
        /// <summary>
        /// Static initializers run in text order, so persistanceFilePath is built from
        /// rootFilePath; both are fixed on first use of the type. Example: booth B1 and user U1
        /// give Persistence\B1\U1\Persistance.xml.
        /// </summary>
        public static string rootFilePath = Path.Combine("Persistence", StaticData.Instance.BoothID, StaticData.Instance.OriginatingUserDesc);
        public static string persistanceFilePath = Path.Combine(rootFilePath, "Persistance.xml");

        /// <summary>
        /// Holds Persistance.xml open with FileShare.None from Deserialize until Serialize closes
        /// it, so no other process can open the file meanwhile.
        /// </summary>
        public static FileStream stream;

        static CustomMessageBoxService messageBoxService = new CustomMessageBoxService();
        /// <summary>
        /// Static, so ApplyWorkspace runs for one window at a time across all windows and threads.
        /// </summary>
        static object searlizationLock = new object();

        private WindowManager windowManager;

        /// <summary>
        /// Fragments matched with Contains against WindowKey, so a key such as "ChartWindow2"
        /// counts as listed.
        /// </summary>
        private List<string> mainThreadWindows;

        /// <summary>
        /// Guards additions to workSpaceData, which AddWorkSpaceFile makes from inside each
        /// window's dispatcher callback.
        /// </summary>
        private object workSpacelock = new object();

        /// <summary>
        /// XmlSerializer calls this parameterless constructor while deserializing, so windowManager
        /// and mainThreadWindows are set on a loaded instance as well as a new one.
        /// </summary>
        public PersistenceManager()
        {
            windowManager = WindowManager.Instance;
            workSpaceData = new ConcreteKeyedCollection<string, WorkSpaceData>(x => x.WorkSpaceName);
            mainThreadWindows = new List<string>
            {
                "MainbarWindow",
                "ChartWindow",
                "ChatWindow",
                "ExchangeAgreementWindow",
                "MktTickerSettingWindow",
            };
        }

        /// <summary>
        /// This public field is what Serialize writes into Persistance.xml and Deserialize reads
        /// back.
        /// </summary>
        public ConcreteKeyedCollection<string, WorkSpaceData> workSpaceData;

        /// <summary>
        /// Private, so XmlSerializer neither writes nor reads it. It is set only when the user
        /// continues after the index file is locked; then SavePersistence, RestorePersistence and
        /// both theme methods return early.
        /// </summary>
        private bool isNoPersistMode { get; set; }

        public static PersistenceManager Instance
        {
            get
            {
                if (persistenceManager == null)
                {
                    lock (_lock)
                    {
                        if (persistenceManager == null)
                        {
                            // Deserialize returns null when the user declines to continue; the
                            // field stays null, so the next access runs Deserialize and asks
                            // again.
                            persistenceManager = Deserialize();
                        }
                    }
                }

                return persistenceManager;
            }
        }

        /// <summary>
        /// Deletes the layout and state files recorded for the workspace and empties its window
        /// list; the workspace entry and its theme remain. A file that no longer exists is skipped.
        /// </summary>
        public void removeLastPersistence(string WorkSpaceName)
        {
            if (!workSpaceData.Contains(WorkSpaceName))
            {
                _logger.Warn("{Class} : {Method}, Workspacedata : {WorkSpaceName} not found.", nameof(PersistenceManager), nameof(PersistenceManager), WorkSpaceName);
                return;
            }

            _logger.Info("{Class} : {Method}, Removing WorkSpace {WorkSpaceName}.", nameof(PersistenceManager), nameof(PersistenceManager), WorkSpaceName);

            var workspace = workSpaceData[WorkSpaceName];

            foreach (var winData in workspace.WindowList)
            {
                RemoveFile(winData.PersistanceFileDirectory);
                if (winData.DataContextFileDirectory != null)
                {
                    RemoveFile(winData.DataContextFileDirectory);
                }
            }

            workspace.WindowList.Clear();
        }

        public void SavePersistence(string WorkSpaceName)
        {
            if (isNoPersistMode) return;

            _logger.Info("{Class} : {Method}, Saving WorkSpace {WorkSpaceName}.", nameof(PersistenceManager), nameof(PersistenceManager), WorkSpaceName);

            // Clearing first means windows closed since the last save leave neither entries nor
            // files behind.
            removeLastPersistence(WorkSpaceName);

            var WindowInfoCollection = WindowManager.Instance.WindowInfoCollection.ToList();

            // The listed windows are saved first and then taken out of a local copy of the
            // manager's collection, so the loop below does not save them a second time.
            var filterIPO3Windows = WindowInfoCollection.Where(x => x != null && mainThreadWindows.Any(y => y != null && x.WindowKey.Contains(y))).ToList();


            if (filterIPO3Windows != null)
            {
                foreach (var IPO3win in filterIPO3Windows)
                {
                    SaveWindowPersistence(IPO3win, WorkSpaceName);
                    WindowInfoCollection.Remove(IPO3win);
                }
            }

            foreach (var win in WindowInfoCollection)
            {
                SaveWindowPersistence(win, WorkSpaceName);
            }
            
            // The theme is stored under DefaultWorkspace whatever WorkSpaceName is, and only if
            // that workspace already has an entry.
            SetPersistedTheme(DefaultWorkspaceName);
            

            // Serialize closes the shared stream after writing; a later save opens it again.
            Serialize();
        }

        /// <summary>
        /// Runs the capture on the window's own dispatcher and blocks until it finishes. Normally
        /// it writes files, adds an entry through AddWorkSpaceFile and returns null. With
        /// isFaultyWindow it writes nothing to disk or workSpaceData and returns layout and state
        /// in memory streams.
        /// </summary>
        public WindowData SaveWindowPersistence(WindowInfo win, string WorkSpaceName, bool isFaultyWindow = false)
        {
            WindowData winData = null;
            Stream persistenceFileStream = null;
            Stream dataContextStream = null;

            if (win != null && win.IsDialog)
            {
                return winData;
            }

            // A window whose dispatcher is gone or shutting down cannot run Invoke, so it is
            // logged and skipped.
            if (win == null || win.Window == null || win.Window.Dispatcher == null || win.Window.Dispatcher.HasShutdownFinished || win.Window.Dispatcher.HasShutdownStarted)
            {
                _logger.Error("{Class} : {Method}, Window not found.", nameof(PersistenceManager), nameof(PersistenceManager));
                return winData;
            }
            win.Window.Dispatcher.Invoke(() =>
            {
                // Example: workspace "Work1", Tag "ChartWindow" and WindowId "7" give
                // rootFilePath\Work1\ChartWindow_7.xml for the layout and
                // ChartWindow_7_DataContext.json beside it for the state; without a Tag the
                // window's type name is used.
                var windowFileName = GetWorkSpaceFilename(WorkSpaceName, win.Window.Tag ?? win.Window.GetType().Name, win.WindowId);
                var DataContextFileName = windowFileName + "_DataContext.json";
                windowFileName = windowFileName + ".xml";

                // A window with no WorkspaceManager attached gets no entry.
                if (!(WorkspaceManager.GetWorkspaceManager(win.Window) is WorkspaceManager wspManager)) return;
                try
                {
                    wspManager.CaptureWorkspace(WorkSpaceName);

                    if (isFaultyWindow)
                    {
                        persistenceFileStream = new MemoryStream();
                        wspManager.SaveWorkspace(WorkSpaceName, persistenceFileStream);
                    }
                    else
                        wspManager.SaveWorkspace(WorkSpaceName, windowFileName);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                    // When capture or save fails, the window gets no entry and no state file, and
                    // in faulty mode the method returns null.
                    return;
                }

                // State comes from the DataContext or, without one, from the window itself; either
                // is saved only if it implements IStateInfoHolder.
                var dataContext = win.Window.DataContext != null ? win.Window.DataContext : (object) win.Window;

                if (isFaultyWindow)
                {
                    dataContextStream = SerializeDataContext(dataContext);
                    winData = new WindowData()
                    {
                        PersistenceFileStream = persistenceFileStream,
                        DataContextStream = dataContextStream
                    };
                    // winData is set inside the callback, and because Invoke is synchronous the
                    // return below sees it. The streams stay open; loading rewinds them before
                    // reading.
                    return;
                }

                // Without saved state the entry keeps a null DataContextFileDirectory, which
                // removeLastPersistence and LoadPersistedWindow both check.
                if (!SerializeDataContext(dataContext, DataContextFileName))
                    DataContextFileName = null;
                AddWorkSpaceFile(WorkSpaceName, windowFileName, win.Window.Tag ?? win.Window.GetType().Name,
                    DataContextFileName);
            });

            return winData;
        }

        private string GetWorkSpaceFilename(string workspaceName, object windowType, string windowID)
        {
            var filePath = Path.Combine(rootFilePath, workspaceName, $"{windowType}_{windowID}");
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            return filePath;
        }

        public string GetPersistedTheme(string WorkSpaceName)
        {
            if (isNoPersistMode)
                return null;

            if (!workSpaceData.Contains(WorkSpaceName))
                return null;

            return workSpaceData[WorkSpaceName].ThemeName;
        }

        public void RestorePersistence(string WorkSpaceName)
        {
            if (isNoPersistMode)
                return;

            if (!workSpaceData.Contains(WorkSpaceName)) return;

            _logger.Info("{Class} : {Method}, Resttoring workSpace {WorkspaceName}.", nameof(PersistenceManager), nameof(RestorePersistence), WorkSpaceName);

            var workspace = workSpaceData[WorkSpaceName];

            // Two passes put the listed windows ahead of the rest, each pass keeping the saved
            // order; null entries are skipped in both.
            foreach (var winData in workspace.WindowList.Where(x => x != null && mainThreadWindows.Any(y => y != null && x.WindowKey.Contains(y))))
            {
                LoadPersistedWindow(winData, WorkSpaceName);
            }

            foreach (var winData in workspace.WindowList.Where(x => x != null && !mainThreadWindows.Any(y => y != null && x.WindowKey.Contains(y))))
            {
                LoadPersistedWindow(winData, WorkSpaceName);
            }
        }

        public void LoadPersistedWindow(WindowData windowData, string WorkSpaceName)
        {
            // MainbarWindow is reopened even when the package checks refuse it; any other key
            // needs both checks to pass.
            if (!IsShowPersistedWindow(windowData.WindowKey) && windowData.WindowKey != "MainbarWindow")
                return;

            _logger.Info("{Class} : {Method}, Generating window {WindowKey}.", nameof(PersistenceManager), nameof(LoadPersistedWindow),
                windowData.WindowKey);

            ExpandoObject DataContext = null;
            var refId = string.Empty;

            // An in-memory stream from faulty-mode saving is preferred over a state file; with
            // neither, DataContext stays null and refId stays empty.
            if (windowData.DataContextStream != null)
                DataContext = DeserializeDataContext(windowData.DataContextStream);
            else if (windowData.DataContextFileDirectory != null)
                DataContext = DeserializeDataContext(windowData.DataContextFileDirectory);

            // ReferenceId from the saved state goes to ShowPersistWindow, defaulting to an empty
            // string when absent.
            if (DataContext != null)
                refId = DataContext.GetValueOrDefault<string>("ReferenceId", "");

            Action<Window> windowProcessor = (window) =>
            {
                if (window == null) return;
                // Layout and state are applied in the Loaded handler, so they run only after the
                // window has loaded.
                window.Loaded += (s, e) =>
                {
                    if (windowData.PersistenceFileStream != null)
                        LoadAndApplyWorkSpace(window, WorkSpaceName, "", windowData.WindowKey,
                            windowData.PersistenceFileStream);
                    else
                        LoadAndApplyWorkSpace(window, WorkSpaceName, windowData.PersistanceFileDirectory,
                            windowData.WindowKey);

                    // Missing state becomes an empty ExpandoObject, so SetState still gets a
                    // non-null argument.
                    if (DataContext == null) DataContext = new ExpandoObject();
                    if (window.DataContext != null)
                    {
                        // State goes to the DataContext when it implements IStateInfoHolder; only
                        // otherwise is the window tried, the same order used when saving.
                        if (window.DataContext is IStateInfoHolder stateDC)
                        {
                            stateDC.SetState(DataContext);
                            return;
                        }
                    }

                    if (((object) window) is IStateInfoHolder ifc)
                    {
                        ifc.SetState(DataContext);
                    }
                };
            };

            windowManager.ShowPersistWindow(windowProcessor, windowData.WindowKey, refId, null, true);
        }

        private bool IsShowPersistedWindow(string WindowKey)
        {
            return PackageManager.Instance.CheckIsWindowAllowed(WindowKey) && PackageManager.Instance.IsOrderCreationAllowedForWindow(WindowKey);
        }

        void LoadAndApplyWorkSpace(Window window, string workspaceName, string FileName, string WindowKey = "", Stream stream = null)
        {
            if (!(WorkspaceManager.GetWorkspaceManager(window) is WorkspaceManager wspManager)) return;

            if (stream != null)
            {
                // Rewinds so LoadWorkspace reads from the start, whatever position earlier writing
                // left.
                stream.Seek(0, SeekOrigin.Begin);
                _logger.Info("{Class} : {Method}, Applying persistance from stream for {WindowKey}.", nameof(PersistenceManager), nameof(LoadAndApplyWorkSpace), WindowKey);
                wspManager.LoadWorkspace(workspaceName, stream);
            }
            else
            {
                _logger.Info("{Class} : {Method}, Applying persistance file {FileName}.", nameof(PersistenceManager), nameof(LoadAndApplyWorkSpace), FileName);
                wspManager.LoadWorkspace(workspaceName, FileName);
            }


            // ApplyWorkspace runs under the static lock, one window at a time. RemoveWorkspace in
            // finally drops the loaded workspace from this window's manager whether applying
            // succeeds or throws.
            lock (searlizationLock)
            {
                try
                {
                    wspManager.ApplyWorkspace(workspaceName);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                    return;
                }
                finally
                {
                    wspManager.RemoveWorkspace(workspaceName);
                }
            }
        }


        private void RemoveFile(string fileAddress)
        {
            if (File.Exists(fileAddress))
            {
                _logger.Info("{Class} : {Method}, Deleting file {FileAddress}.", nameof(PersistenceManager), nameof(RemoveFile), fileAddress);
                File.Delete(fileAddress);
            }
        }

        public void SetPersistedTheme(string WorkSpaceName)
        {
            var appConfiguration = ApplicationThemeHelper.ApplicationThemeName;
            if (isNoPersistMode) return;
            if (!workSpaceData.Contains(WorkSpaceName)) return;
           
            workSpaceData[WorkSpaceName].ThemeName = appConfiguration;
        }


        /// <summary>
        /// Creates the workspace entry on first use, then appends one WindowData per saved window,
        /// with WindowKey stored through ToString.
        /// </summary>
        private void AddWorkSpaceFile(string WorkSpaceName, string WorkSpaceFileName, object WindowKey,
            string DataContextFileName)
        {
            lock (workSpacelock)
            {
                if (!workSpaceData.Contains(WorkSpaceName))
                    workSpaceData.Add(new WorkSpaceData
                    {
                        WorkSpaceName = WorkSpaceName,
                        WindowList = new List<WindowData>(),
                    });

                workSpaceData[WorkSpaceName].WindowList.Add(new WindowData
                {
                    DataContextFileDirectory = DataContextFileName,
                    WindowKey = WindowKey.ToString(),
                    PersistanceFileDirectory = WorkSpaceFileName
                });
            }
        }

        #region Legacy Support

        /// <summary>
        /// Writes the state as one JSON line and returns true. It returns false when the object is
        /// not an IStateInfoHolder or on any exception. The writer opens in append mode, so an
        /// existing file gains another line.
        /// </summary>
        static bool SerializeDataContext(object dataContext, string filePath)
        {
            try
            {
                if (dataContext is IStateInfoHolder stateDataContext)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    var state = stateDataContext.GetState();
                    string stateString = JsonConvert.SerializeObject(state);
                    var restoredState = JsonConvert.DeserializeObject<ExpandoObject>(stateString,
                        new ExpandoObjectConverter());

                    using (StreamWriter outputFile = new StreamWriter(filePath, true))
                    {
                        outputFile.WriteLine(stateString.ToString());
                        outputFile.Close();
                    }

                    _logger.Info("{Class} : {Method}, Data Context {FilePath} Saved.", nameof(PersistenceManager), nameof(SerializeDataContext), filePath);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file and parses it with ExpandoObjectConverter, so nested JSON objects
        /// also become ExpandoObjects; a missing file or invalid JSON gives null.
        /// </summary>
        ExpandoObject DeserializeDataContext(string DataContextFileDirectory)
        {
            if (File.Exists(DataContextFileDirectory))
            {
                try
                {
                    var state = File.ReadAllText(DataContextFileDirectory);
                    var restoredState =
                        JsonConvert.DeserializeObject<ExpandoObject>(state, new ExpandoObjectConverter());

                    _logger.Info("{Class} : {Method}, Data Context {DataContextFileDirectory} Restored.", nameof(PersistenceManager), nameof(DeserializeDataContext), DataContextFileDirectory);

                    return restoredState;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                    return null;
                }
            }

            return null;
        }

        #endregion

        #region Save Load

        private static PersistenceManager Deserialize()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(persistanceFilePath));

            if (File.Exists(persistanceFilePath))
            {
                try
                {
                    // Opened with FileShare.None and left open on success, which locks the file
                    // until Serialize closes it.
                    stream =
                        new FileStream(persistanceFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(PersistenceManager));
                    var temp = xmlSerializer.Deserialize(stream) as PersistenceManager;
                    return temp;
                }
                catch (IOException)
                {
                    // An IOException while opening or reading asks the user: Yes gives a manager
                    // that persists nothing, No gives null.
                    var result = messageBoxService.ShowMessage(
                        "Persistence Files are used by another process do you want to continue without persistence",
                        "Files are used by another process", MessageButton.YesNo, MessageIcon.Question);
                    if (result == MessageResult.Yes)
                    {
                        var newPM = new PersistenceManager();
                        newPM.isNoPersistMode = true;
                        return newPM;
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as XML that does not fit this type, is logged and
                    // yields an empty manager; if the file was opened, the stream stays assigned,
                    // so the next save overwrites it.
                    _logger.Error(ex, ex.Message);
                    return new PersistenceManager();
                }
            }

            // With no file yet, one is created empty and held open for the first save.
            stream = new FileStream(persistanceFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            return new PersistenceManager();
        }

        private void Serialize()
        {
            if (stream == null) return;
            // A stream closed by an earlier save reports CanWrite false, so the file is reopened;
            // if that throws IOException, the save is logged and dropped.
            if (!stream.CanWrite)
            {
                try
                {
                    stream = new FileStream(persistanceFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException ex)
                {
                    _logger.Error(ex, ex.Message);
                    return;
                }
            }
            if (!stream.CanSeek || !stream.CanRead || !stream.CanWrite) return;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PersistenceManager));
            // Truncating first keeps a shorter document from leaving the tail of the previous one.
            // The static instance is what gets written.
            stream.SetLength(0);
            xmlSerializer.Serialize(stream, persistenceManager);
            stream.Flush();
            stream.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Writes the JSON as one length-prefixed UTF-8 string; leaveOpen keeps the MemoryStream
        /// usable after the writer is disposed. Objects that are not IStateInfoHolder, and any
        /// exception, give null.
        /// </summary>
        static Stream SerializeDataContext(object dataContext)
        {
            Stream stream = null;

            try
            {
                if (dataContext is IStateInfoHolder stateDataContext)
                {
                    var state = stateDataContext.GetState();
                    string stateString = JsonConvert.SerializeObject(state);
                    stream = new MemoryStream();
                    using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                    {
                        writer.Write(stateString);
                    }
                    _logger.Info("{Class} : {Method}, Data Context stream saved.", nameof(PersistenceManager), nameof(SerializeDataContext));
                    return stream;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads back the length-prefixed string from the start of the stream. A successful read
        /// disposes the stream, so a DataContextStream serves one restore; on failure it stays open
        /// and null is returned.
        /// </summary>
        ExpandoObject DeserializeDataContext(Stream stream)
        {
            if (stream != null && stream.CanSeek)
            {
                try
                {
                    string state;
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                    {
                        state = reader.ReadString();
                    }
                    var restoredState = JsonConvert.DeserializeObject<ExpandoObject>(state, new ExpandoObjectConverter());
                    _logger.Info("{Class} : {Method}, Data Context stream restored.", nameof(PersistenceManager), nameof(DeserializeDataContext));
                    stream.Dispose();
                    return restoredState;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                    return null;
                }
            }

            return null;
        }

        #endregion Save Load
    }
}
