/*
 * Window management contract in which open windows sit in a concurrent dictionary keyed by name.
 * Windows are shown and closed through their view models, and Show returns a nullable bool.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;

namespace Shared.WPF.Services.Interfaces
{
    public interface IWindowService
    {
        ConcurrentDictionary<string, Window> OpenWindows { get; }

        bool? Show(object viewModel);

        void RestoreWindow(string winName);

        void Close(object viewModel, CancelEventArgs cancelEventArgs = null);

        void ShutdownApplication();

        void UpdateOpenWindowsState(string state);

        object GetViewModelForWindow(string windowName);
    }
}
