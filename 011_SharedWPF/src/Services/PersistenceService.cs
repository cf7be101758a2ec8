/*
 * Saves and restores a WPF workspace: per-window DevExpress layouts, view-model state as JSON, and
 * an XML index of saved windows plus the current theme. Init sets the root folder and creates an
 * empty in-memory Workspace, and SaveWindowPersistence, SaveWorkSpace, CleanWorkspace and
 * SaveLastUserDetails return early until Init has run. SaveWindowPersistence writes one window's
 * files and records it in Workspace.WindowList, and SaveWorkSpace writes that list to
 * Workspace.xml. RestoreWorkspace reads the list back, applies the theme and asks the window
 * service to reopen each window, which can then call RestoreWindowPersistence to load its layout
 * and state. Last-user details are kept separately in a folder supplied by the caller.
 */
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using Shared.WPF.Data;
using Shared.WPF.Data.Interfaces;
using Shared.WPF.Services.Interfaces;

namespace Shared.WPF.Services;

public class PersistenceService : IPersistenceService
{
    private readonly IThemeService _themeService;
    private const string WORKSPACE_DIR_NAME = "DefaultWorkspace";
    private const string WORKSPACE_FILE_NAME = "Workspace.xml";
    /// <summary>
    /// Empty until Init, and file paths are built from it. For root "root" and window "Main", the
    /// layout file is root/DefaultWorkspace/Main.xml.
    /// </summary>
    private string _rootPersistenceDirPath = "";
    /// <summary>
    /// Shared by GetLastUserDetailsFile, and set as a side effect of both GetLastUserDetails and
    /// SaveLastUserDetails.
    /// </summary>
    private string _rootLastUserDetailsDirPath = "";
    private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name!);

    public Workspace? Workspace { get; set; }

    public PersistenceService(IThemeService themeService)
    {
        _themeService = themeService;
    }

    public void Init(string rootPersistenceDirPath)
    {
        _logger.Info("Initializing Persistence.");
        _rootPersistenceDirPath = rootPersistenceDirPath;
        // Creates the per-window folder so later layout and state files have a directory to be
        // written into.
        Directory.CreateDirectory(Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME));

        Workspace = new Workspace
        {
            Name = WORKSPACE_DIR_NAME,
            ThemeName = "",
            WindowList = new List<PersistedWindow>()
        };

        _logger.Info("Initialized Persistence.");
    }

    public void SaveWindowPersistence(Window window)
    {
        if (Workspace == null)
        {
            return;
        }

        try
        {
            _logger.Info("Saving Window Persistence for {Name}", window.Name);

            // Runs on the window's dispatcher because the layout and DataContext belong to the UI
            // thread. Dispatcher.Invoke rethrows exceptions from the delegate, so the catch below
            // logs them.
            window.Dispatcher.Invoke(new Action(() =>
            {
                var persistenceFile = GetWindowPersistenceFile(window.Name);
                var dataContextFile = GetWindowDataContextFile(window.Name);
                // Nothing is saved or recorded for a window without an attached WorkspaceManager.
                if (WorkspaceManager.GetWorkspaceManager(window) is WorkspaceManager workspace)
                {
                    workspace.CaptureWorkspace(WORKSPACE_DIR_NAME);
                    workspace.SaveWorkspace(WORKSPACE_DIR_NAME, persistenceFile);
                    SaveDataContext(window.DataContext, dataContextFile);

                    // Removes earlier entries with the same name, so saving a window twice leaves
                    // one entry pointing at the newest files.
                    foreach (var existing in Workspace?.WindowList.Where(w => w.Name == window.Name).ToList() ?? new List<PersistedWindow>())
                    {
                        Workspace?.WindowList.Remove(existing);
                    }

                    Workspace?.WindowList.Add(new PersistedWindow
                    {
                        Name = window.Name,
                        DataContextFilePath = dataContextFile,
                        PersistenceFilePath = persistenceFile
                    });
                    _logger.Info("Saved Window Persistence for {Name}.", window.Name);
                }
            }));
        }
        catch (Exception e)
        {
            _logger.Error(e, "Saving Window Persistence Error");
        }
    }

    public void SaveWorkSpace()
    {
        if (Workspace == null || string.IsNullOrEmpty(_rootPersistenceDirPath))
        {
            return;
        }

        _logger.Info("Saving workspace.");
        // The theme is captured at save time, so Workspace.xml records whatever theme is applied
        // when this runs.
        Workspace.ThemeName = _themeService.CurrentlyAppliedTheme;
        if (!SerializeWorkspace(Workspace))
        {
            _logger.Info("Saving workspace failed.");

            return;
        }

        _logger.Info("Saved workspace.");
    }

    public bool RestoreWorkspace(IWindowService windowService)
    {
        _logger.Info("Restoring workspace.");
        var count = 0;
        // The read workspace is used only here; the Workspace property is not replaced. A missing
        // or unreadable file gives a count of 0 and so false.
        if (DeserializeWorkspace() is Workspace workspace)
        {
            _themeService.ApplyTheme(workspace.ThemeName);
            foreach (var windows in workspace.WindowList.ToList())
            {
                windowService.RestoreWindow(windows.Name);
                count++;
            }
        }

        _logger.Info("Restored workspace windows {count}.", count);

        return count > 0;
    }

    public void RestoreWindowPersistence(Window window)
    {
        try
        {
            window.Dispatcher.Invoke(new Action(() =>
            {
                _logger.Info("Restoring Window Persistence for {Name}", window.Name);
                if (WorkspaceManager.GetWorkspaceManager(window) is WorkspaceManager workspace)
                {
                    // Both the layout and the state restore depend on the layout file existing;
                    // with no layout file, the JSON state is not read either.
                    if (File.Exists(GetWindowPersistenceFile(window.Name)))
                    {
                        _logger.Info("Window Persistence for {Name} found.", window.Name);
                        workspace.LoadWorkspace(window.Name, GetWindowPersistenceFile(window.Name));
                        workspace.ApplyWorkspace(window.Name);
                        _logger.Info("Applied Workspace for {Name}.", window.Name);

                        // State is restored only for view models implementing IAmStatefulObject
                        // and only when their JSON file parses.
                        var statefulObject = window.DataContext as IAmStatefulObject;
                        if (statefulObject != null)
                        {
                            _logger.Info("Getting data context for {Name}.", window.Name);
                            var state = GetDataContext(GetWindowDataContextFile(window.Name));
                            if (state != null)
                            {
                                statefulObject.SetState(state);
                                _logger.Info("Set data context for {Name}.", window.Name);
                                _logger.Info("State is set {Name}.", window.Name);
                            }
                        }
                    }
                    else
                    {
                        _logger.Info("Persistence file not found for {Name}.", window.Name);
                    }
                }
            }));
        }
        catch (Exception e)
        {
            _logger.Error(e, "Restoring Window Persistence Error");
        }
    }

    public void DeleteWindowPersistence(Window window)
    {
        // Removes only the layout file; the state JSON and the WindowList entry remain.
        window.Dispatcher.Invoke(new Action(() =>
        {
            if (File.Exists(GetWindowPersistenceFile(window.Name)))
            {
                File.Delete(GetWindowPersistenceFile(window.Name));
            }
        }));
    }

    public void CleanWorkspace()
    {
        if (Workspace == null || string.IsNullOrEmpty(_rootPersistenceDirPath))
        {
            return;
        }

        if (Directory.Exists(Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME)))
        {
            // Deletes the folder recursively and then recreates it empty, so later window saves
            // still have a place to write. Clearing the list keeps the next SaveWorkSpace from
            // listing deleted files.
            Directory.Delete(Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME), true);
        }

        if (File.Exists(GetWorkspaceFile()))
        {
            File.Delete(GetWorkspaceFile());
        }

        Directory.CreateDirectory(Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME));
        Workspace.WindowList.Clear();
    }

    private bool SerializeWorkspace(object data)
    {
        try
        {
            var xmlSerializer = new XmlSerializer(typeof(Workspace));
            // FileMode.Create truncates an existing Workspace.xml. An exception is logged and
            // makes the method return false.
            using (var fileStream = new FileStream(GetWorkspaceFile(), FileMode.Create, FileAccess.ReadWrite))
            {
                using var textWriter = new StreamWriter(fileStream);
                _logger.Info("Serialized workspace {WORKSPACE_DIR_NAME}.", WORKSPACE_DIR_NAME);
                xmlSerializer.Serialize(textWriter, data);

                return true;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Serializing workspace Error");
        }

        return false;
    }

    private object? DeserializeWorkspace()
    {
        try
        {
            // Returns null when the file is missing or cannot be deserialized, and logs which of
            // the two happened.
            if (File.Exists(GetWorkspaceFile()))
            {
                var xmlSerializer = new XmlSerializer(typeof(Workspace));
                using (var fileStream = new FileStream(GetWorkspaceFile(), FileMode.Open, FileAccess.Read))
                {
                    _logger.Info("Workspace {WORKSPACE_DIR_NAME} deserialized.", WORKSPACE_DIR_NAME);

                    return xmlSerializer.Deserialize(fileStream);
                }
            }

            _logger.Info("Workspace {WORKSPACE_DIR_NAME} deserialization failed! Workspace file not found.", WORKSPACE_DIR_NAME);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Deserializing workspace Error: ");
        }

        return null;
    }

    private void SaveDataContext(object dataContext, string filePath)
    {
        try
        {
            // A DataContext that does not implement IAmStatefulObject gets no state file. The
            // append flag false below overwrites any earlier file.
            if (dataContext is IAmStatefulObject obj)
            {
                var state = obj.GetState();
                string serializedContext = JsonConvert.SerializeObject(state);
                using (var fileStream = new StreamWriter(filePath, false))
                {
                    fileStream.WriteLine(serializedContext);
                }

                _logger.Info("Data context '{filePath}' saved", filePath);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Saving Window DataContext Error");
        }
    }

    private ExpandoObject? GetDataContext(string filePath)
    {
        if (File.Exists(filePath))
        {
            try
            {
                // ExpandoObjectConverter turns nested JSON objects into ExpandoObjects, so
                // SetState gets plain dynamic objects.
                var deserializedObject = JsonConvert.DeserializeObject<ExpandoObject>(
                    File.ReadAllText(filePath),
                    new ExpandoObjectConverter());

                _logger.Info("Data context '" + filePath + "' restored");

                return deserializedObject;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while getting data Context for {filePath}", filePath);
            }
        }
        else
        {
            _logger.Info("Window dataContext file does not exist. {filePath}", filePath);
        }

        return null;
    }

    private string GetLastUserDetailsFile()
    {
        return Path.Combine(_rootLastUserDetailsDirPath, "LastUserDetails.xml");
    }

    public LastUserDetails? GetLastUserDetails(string lastUserDetailsDirPath)
    {
        try
        {
            _rootLastUserDetailsDirPath = lastUserDetailsDirPath;
            if (File.Exists(GetLastUserDetailsFile()))
            {
                // FileShare.ReadWrite allows the read while another handle has the file open for
                // writing. A file that does not deserialize to LastUserDetails yields null.
                using (var f = new FileStream(GetLastUserDetailsFile(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var xmlSerializer = new XmlSerializer(typeof(LastUserDetails));
                    return xmlSerializer.Deserialize(f) as LastUserDetails;
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error while deserializing last user login.");
        }

        return null;
    }

    public void SaveLastUserDetails(LastUserDetails user, string lastUserDetailsDirPath)
    {
        // Skipped unless Init has run, even though this file lives in its own folder. Unlike the
        // other save methods, it does not catch serialization or IO exceptions.
        if (Workspace == null || string.IsNullOrEmpty(_rootPersistenceDirPath))
        {
            return;
        }

        _rootLastUserDetailsDirPath = lastUserDetailsDirPath;
        Directory.CreateDirectory(_rootLastUserDetailsDirPath);
        var xmlSerializer = new XmlSerializer(typeof(LastUserDetails));
        using (var fileStream = new FileStream(GetLastUserDetailsFile(), FileMode.Create, FileAccess.ReadWrite))
        {
            using var textWriter = new StreamWriter(fileStream);
            xmlSerializer.Serialize(textWriter, user);
        }
    }

    private string GetWorkspaceFile()
    {
        return Path.Combine(_rootPersistenceDirPath, WORKSPACE_FILE_NAME);
    }

    private string GetWindowPersistenceFile(string windowName)
    {
        return Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME, windowName + ".xml");
    }

    private string GetWindowDataContextFile(string windowName)
    {
        return Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME, windowName + "_DataContext.json");
    }
}
