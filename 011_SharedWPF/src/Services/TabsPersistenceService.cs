/*
 * Saves and restores the set of open tabs: for each tab, its layout and, optionally, its view
 * model state. SaveWorkSpace rebuilds Workspace from the tab service's TabItemsList. For each tab
 * it has the DevExpress WorkspaceManager write a layout XML file, writes a JSON file for a
 * stateful view model, and then writes the tab list as XML. RestoreWorkSpace reads that list, asks
 * the tab service to recreate each view, and waits for the view's first Loaded event before
 * applying layout and state. Init must run first so the root directory is set and the subfolder
 * exists. Most errors are logged and swallowed, so one bad tab does not stop the others.
 */
using DevExpress.Xpf.Core;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using Shared.WPF.Data;
using Shared.WPF.Data.Interfaces;
using Shared.WPF.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Shared.WPF.Services
{
    public class TabsPersistenceService : ITabsPersistenceService
    {
        /// <summary>
        /// Supplies the list of open tabs when saving and recreates the views when restoring.
        /// </summary>
        private readonly ITabsService _tabsService;
        private const string WORKSPACE_DIR_NAME = "DefaultWorkspace";
        private const string WORKSPACE_FILE_NAME = "TabsWorkspace.xml";
        /// <summary>
        /// Empty until Init, so any path built before then is relative to the process's current
        /// directory.
        /// </summary>
        private string _rootPersistenceDirPath = "";
        /// <summary>
        /// Replaced by both Init and SaveWorkSpace; SaveTabPersistence appends one entry per saved
        /// tab.
        /// </summary>
        public TabsWorkspace Workspace { get; set; }
        /// <summary>
        /// The tab list file sits directly in the root, while per-tab files go into the
        /// DefaultWorkspace subfolder.
        /// </summary>
        private string GetWorkspaceFile() { return System.IO.Path.Combine(_rootPersistenceDirPath, WORKSPACE_FILE_NAME); }
        /// <summary>
        /// Example: with root R and name "OrdersView_42" this gives
        /// R/DefaultWorkspace/OrdersView_42.xml; the data context variant below gives
        /// R/DefaultWorkspace/OrdersView_42_DataContext.json.
        /// </summary>
        private string GetDxTabItemPersistenceFilePath(string tabName)
        {
            return System.IO.Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME, (tabName) + ".xml");
        }
        private string GetDxTabItemDataContextFilePath(string tabName)
        {
            return System.IO.Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME, (tabName) + "_DataContext.json");
        }
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// GetRequiredService throws if no ITabsService is registered, so construction fails early
        /// rather than on first save.
        /// </summary>
        public TabsPersistenceService(IServiceProvider serviceProvider)
        {
            _tabsService = serviceProvider.GetRequiredService<ITabsService>();
        }
        public void Init(string rootPersistenceDirPath)
        {
            _logger.Info("Initializing Persistence.");
            _rootPersistenceDirPath = rootPersistenceDirPath;
            // Per-tab files are written into this subfolder, so saving would fail without it;
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_rootPersistenceDirPath, WORKSPACE_DIR_NAME));
            Workspace = new TabsWorkspace()
            {
                Name = WORKSPACE_DIR_NAME,
                TabsList = new List<PersistedTab>()
            };
            _logger.Info("Initialized Persistence.");
        }
        public void SaveWorkSpace()
        {
            // Starting from an empty list on every save means tabs closed since the last save drop
            // out of the saved workspace.
            Workspace = new TabsWorkspace()
            {
                Name = WORKSPACE_DIR_NAME,
                TabsList = new List<PersistedTab>()
            };
            // TabItemsList is created by the tab service's Init, which must therefore have run
            // before saving.
            foreach (var item in _tabsService.TabItemsList)
            {
                SaveTabPersistence(item);
            }
            // Written even when no tab was added, which replaces any earlier list with an empty
            // one.
            SerializeWorkspace(Workspace);
        }
        public bool RestoreWorkSpace()
        {
            _logger.Info("Restoring Tabs workspace.");
            int restoreCount = 0;
            // Null when the file is missing or cannot be read; then nothing is restored and the
            // method returns false.
            var workspace = DeserializeWorkspace() as TabsWorkspace;
            if (workspace != null)
            {
                foreach (var tab in workspace.TabsList.ToList())
                {
                    // Restore throws when no view or view model matches ViewName; that exception
                    // is not caught here and ends the whole restore.
                    UserControl view = _tabsService.Restore(tab);
                    if (view != null)
                    {
                        // Loaded can fire again when the view is reattached, so the handler
                        // detaches itself and the saved layout and state are applied once.
                        RoutedEventHandler onLoaded = null;
                        onLoaded = (sender, args) =>
                        {
                            view.Loaded -= onLoaded;
                            RestoreTabPersistence(view, tab);
                        };
                        view.Loaded += onLoaded;
                        // Counts views that were created, not layouts that were applied, since
                        // applying happens later on Loaded.
                        ++restoreCount;
                    }
                }
            }
            _logger.Info("Restored workspace Tabs {count}.", restoreCount);
            return restoreCount > 0;
        }

        private void SaveTabPersistence(DXTabItem dxTabItem)
        {
            if (Workspace == null)
            {
                return;
            }
            try
            {
                // Dispatcher.Invoke runs the body on the tab's UI thread, so its DataContext and
                // Content can be read even when saving starts elsewhere.
                dxTabItem.Dispatcher.Invoke(() =>
                {
                    // Only tabs whose DataContext is a CustomTabItem are saved; any other tab is
                    // skipped without a log entry.
                    switch (dxTabItem.DataContext)
                    {
                        case CustomTabItem item:
                            _logger.Info("Saving Tab Persistence for {Title}", item.Title);
                            // The key ViewName_UniqueIdentifier is the same one
                            // TabsService.Restore sets as the view's serialization ID and that
                            // restoring uses to find these files.
                            string filePath = GetDxTabItemPersistenceFilePath(item.ViewName + "_" + item.UniqueIdentifier);
                            string dataContextFilePath = GetDxTabItemDataContextFilePath(item.ViewName + "_" + item.UniqueIdentifier);
                            // The manager is looked up on the view inside the tab; without one, no
                            // layout or state file is written but the tab is still listed below.
                            DevExpress.Xpf.Core.WorkspaceManager manager = DevExpress.Xpf.Core.WorkspaceManager.GetWorkspaceManager(dxTabItem.Content as FrameworkElement) as DevExpress.Xpf.Core.WorkspaceManager;
                            if (manager != null)
                            {
                                // The capture takes the current layout under the given name;
                                // SaveWorkspace then writes that captured snapshot to the file.
                                manager.CaptureWorkspace(WORKSPACE_DIR_NAME);
                                manager.SaveWorkspace(WORKSPACE_DIR_NAME, filePath);
                                // State is written only when a layout manager exists, since this
                                // check is nested inside that branch.
                                if (item.ViewModel is IAmStatefulObject)
                                {
                                    SaveDataContext(item.ViewModel, GetDxTabItemDataContextFilePath(item.ViewName + "_" + item.UniqueIdentifier));
                                }
                                _logger.Info("Saved Tab Persistence for {Title}.", item.Title);
                            }
                            PersistedTab tab = new PersistedTab();
                            tab.UniqueIdentifier = item.UniqueIdentifier;
                            // TabsService.Restore rebuilds a Uri from this string with new
                            // Uri(string), so it has to parse there as an absolute URI.
                            tab.IconPath = item.IconPath.ToString();
                            tab.IsDetachable = item.IsDetachable;
                            tab.IsClosable = item.IsClosable;
                            tab.Title = item.Title;
                            tab.ViewName = item.ViewName;
                            // These paths are stored for reference; restoring recomputes them from
                            // ViewName and UniqueIdentifier instead.
                            tab.PersistenceFilePath = filePath;
                            tab.DataContextFilePath = dataContextFilePath;
                            Workspace.TabsList.Add(tab);
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                // If the failure happens before the Add, the tab is missing from the saved list,
                // and the remaining tabs are still saved.
                _logger.Error(ex, "Saving Tab Persistence Error");
            }
        }
        /// <summary>
        /// Called once per restored tab from its first Loaded event, when the view's layout manager
        /// can be reached.
        /// </summary>
        private void RestoreTabPersistence(FrameworkElement elem, PersistedTab tab)
        {
            try
            {
                elem.Dispatcher.Invoke(() =>
                {
                    _logger.Info("Restoring Tab Persistence for {Name}", elem.Name);

                    DevExpress.Xpf.Core.WorkspaceManager manager = DevExpress.Xpf.Core.WorkspaceManager.GetWorkspaceManager(elem) as DevExpress.Xpf.Core.WorkspaceManager;
                    if (manager != null)
                    {
                        // When the layout file is missing, state restore is skipped as well,
                        // because it is nested in this branch.
                        if (System.IO.File.Exists(GetDxTabItemPersistenceFilePath(tab.ViewName + "_" + tab.UniqueIdentifier)))
                        {
                            _logger.Info("Tab Persistence for {Title} found.", tab.Title);
                            manager.LoadWorkspace(tab.ViewName, GetDxTabItemPersistenceFilePath(tab.ViewName + "_" + tab.UniqueIdentifier));
                            manager.ApplyWorkspace(tab.ViewName);
                            _logger.Info("Applied Workspace for {Title}.", tab.Title);

                            // The DataContext here is the view model that TabsService.Restore
                            // assigned to the view.
                            if (elem.DataContext is IAmStatefulObject state)
                            {
                                _logger.Info("Getting data context for {Title}.", tab.Title);
                                var dataContext = GetDataContext(GetDxTabItemDataContextFilePath(tab.ViewName + "_" + tab.UniqueIdentifier));
                                // Null when the JSON file is missing or invalid; the view model
                                // then keeps the state it was created with.
                                if (dataContext != null)
                                {
                                    state.SetState(dataContext);
                                    _logger.Info("Set data context for {Title}.", tab.Title);
                                    _logger.Info("State is set  {Title}.", tab.Title);
                                }
                            }
                        }
                        else
                        {
                            _logger.Info("Persistence file not found for {Name}.", elem.Name);
                        }
                    }                    
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Restoring Window Persistence Error");
            }
        }
        #region serialization
        /// <summary>
        /// FileMode.Create truncates any existing file; any exception is logged and the method
        /// returns false.
        /// </summary>
        private bool SerializeWorkspace(object data)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TabsWorkspace));
                using (System.IO.FileStream fs = new System.IO.FileStream(GetWorkspaceFile(), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fs))
                    {
                        _logger.Info("Serialized workspace {WORKSPACE_DIR_NAME}.", WORKSPACE_DIR_NAME);
                        xmlSerializer.Serialize(streamWriter, data);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Serializing workspace Error");
            }
            return false;
        }
        /// <summary>
        /// Returns the object from XmlSerializer so the caller casts it; null covers both a missing
        /// file and a failed read.
        /// </summary>
        private object DeserializeWorkspace()
        {
            try
            {
                if (System.IO.File.Exists(GetWorkspaceFile()))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TabsWorkspace));
                    using (System.IO.FileStream fs = new System.IO.FileStream(GetWorkspaceFile(), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        _logger.Info("Workspace {WORKSPACE_DIR_NAME} deserialized.", WORKSPACE_DIR_NAME);
                        return xmlSerializer.Deserialize(fs);
                    }
                }
                _logger.Info("Workspace {WORKSPACE_DIR_NAME} deserialization failed! Workspace file not found.", WORKSPACE_DIR_NAME);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Deserializing workspace Error: ");
            }
            return null;
        }
        /// <summary>
        /// Writes GetState's result as JSON and overwrites any existing file; for a non-stateful
        /// object nothing is written.
        /// </summary>
        private void SaveDataContext(Object dataContext, string filePath)
        {
            try
            {
                if (dataContext is IAmStatefulObject state)
                {
                    var stateData = state.GetState();
                    string serializedDataContext = JsonConvert.SerializeObject(stateData);
                    using (var writer = new System.IO.StreamWriter(filePath, false))
                    {
                        writer.WriteLine(serializedDataContext);
                    }
                    _logger.Info("Data context '{filePath}' saved", filePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Saving Window DataContext Error");
            }
        }
        /// <summary>
        /// ExpandoObjectConverter yields nested ExpandoObjects and lists rather than the original
        /// state types, so SetState must accept that dynamic shape.
        /// </summary>
        private ExpandoObject GetDataContext(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    var obj = JsonConvert.DeserializeObject<ExpandoObject>(System.IO.File.ReadAllText(filePath), new Newtonsoft.Json.Converters.ExpandoObjectConverter());
                    _logger.Info("Data context '{filePath}' restored", filePath);
                    return obj;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error while getting data Context for {filePath}", filePath);
                }
            }
            else
            {
                _logger.Info("Window dataContext file does not exist. {filePath}", filePath);
            }
            return null;
        }
        #endregion
    }
}
