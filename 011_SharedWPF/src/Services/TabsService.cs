/*
 * Creates, tracks and removes DevExpress tab items in one DXTabControl. The constructor loads the
 * named view and view model assemblies by name and keeps their types whose names end in "View" and
 * "ViewModel". Open and Restore build the view by exact type name, wrap it in a DXTabItem with a
 * CustomTabItem as both DataContext and Header, add it to TabItemsList and the control, and select
 * it. Restore also resolves the view model through dependency injection. Init must run before
 * Open, Close or Restore, because it sets the control and creates the list.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Shared.WPF.Data;
using Shared.WPF.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace Shared.WPF.Services
{

    public class TabsService : BindableBase, ITabsService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly List<Type> _viewTypesList;
        private readonly List<Type> _viewModelTypesList;
        public DXTabControl TabControl { get; set; }
        public List<DXTabItem> TabItemsList { get; set; }
        public TabsService(IServiceProvider serviceProvider, string viewsAssembly, string viewModelsAssembly)
        {
            _serviceProvider = serviceProvider;

            // Assembly.Load throws if the assembly cannot be found, so a wrong name fails at
            // construction.
            Type[] types = Assembly.Load(viewsAssembly).GetTypes();
            _viewTypesList = types.Where(x => x.Name.EndsWith("View")).ToList();

            Type[] types1 = Assembly.Load(viewModelsAssembly).GetTypes();
            _viewModelTypesList = types1.Where(x => x.Name.EndsWith("ViewModel")).ToList();
        }
        public void Init(Object tabControl)
        {
            // Because of the as-cast, an argument that is not a DXTabControl leaves this null, and
            // adding a tab later then throws.
            TabControl = tabControl as DXTabControl;
            TabItemsList = new List<DXTabItem>();
        }
        public void Open(CustomTabItem tabItem)
        {
            DXTabItem dxTabItem = new DXTabItem();
            UserControl viewInstance = GetViewForViewModel(tabItem.ViewName);
            if (viewInstance != null)
            {
                viewInstance.DataContext = tabItem.ViewModel;
                dxTabItem.Content = viewInstance;
                dxTabItem.DataContext = tabItem;
                dxTabItem.Header = tabItem;
                TabItemsList.Add(dxTabItem);
                TabControl.Items.Add(dxTabItem);
                TabControl.SelectedItem = dxTabItem;
            }
        }
        public void Close(CustomTabItem item)
        {
            // The cast expects every tracked tab's DataContext to be a CustomTabItem, which holds
            // for tabs added by Open and Restore; the first tab with the same UniqueIdentifier is
            // removed.
            var existing = TabItemsList.FirstOrDefault(x => ((CustomTabItem)x.DataContext).UniqueIdentifier == item.UniqueIdentifier);
            if (existing != null)
            {
                TabControl.Items.Remove(existing);
                TabItemsList.Remove(existing);
                // Disposes the view model of the item passed in, not the one stored on the tracked
                // tab.
                if (item.ViewModel is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
        public UserControl Restore(PersistedTab persistedTab)
        {
            DXTabItem dxTabItem = new DXTabItem();
            UserControl viewInstance = GetViewForViewModel(persistedTab.ViewName);
            // Example: ViewName "OrdersView" looks for a type named "IOrdersViewModel" and
            // resolves it from the service provider, so the registration decides its lifetime.
            var viewModel = GetViewModelForView(persistedTab.ViewName);
            CustomTabItem tabItem = new CustomTabItem(persistedTab.ViewName, persistedTab.Title, new Uri(persistedTab.IconPath), viewModel, persistedTab.UniqueIdentifier);

            if (viewModel is IAmViewModel iam)
            {
                // This ID matches the ViewName_UniqueIdentifier key that the persistence service
                // uses for the layout file.
                DXSerializer.SetSerializationID(viewInstance, persistedTab.ViewName + "_" + persistedTab.UniqueIdentifier);
                iam.UniqueIdentifier = persistedTab.UniqueIdentifier;
            }
            viewInstance.DataContext = viewModel;
            dxTabItem.Content = viewInstance;
            dxTabItem.DataContext = tabItem;
            dxTabItem.Header = tabItem;
            TabItemsList.Add(dxTabItem);
            TabControl.Items.Add(dxTabItem);
            TabControl.SelectedItem = dxTabItem;
            return viewInstance;
        }
        private UserControl GetViewForViewModel(string viewName)
        {
            // Matches the type name exactly and throws instead of returning null, so callers never
            // get an empty view.
            Type type = _viewTypesList.FirstOrDefault(t => t != null && t.IsClass && !t.IsAbstract && t.Name == viewName);
            if (type == null)
                throw new InvalidOperationException("Unable to locate view for " + viewName);
            return (UserControl)Activator.CreateInstance(type);
        }
        private Object GetViewModelForView(string viewName)
        {
            var type = _viewModelTypesList.FirstOrDefault(t => t.Name == "I" + viewName + "Model");
            if (type == null)
                throw new InvalidOperationException("Unable to locate view model for " + viewName);
            return _serviceProvider.GetRequiredService(type);
        }
        /// <summary>
        /// Example: ViewName "OrdersView" gives "OrdersView_" followed by a new GUID whose dashes
        /// are replaced with underscores.
        /// </summary>
        private string GetUniqueViewName(CustomTabItem itemBase) { return $"{itemBase.ViewName}_{Guid.NewGuid().ToString().Replace('-', '_')}"; }
    }
}
