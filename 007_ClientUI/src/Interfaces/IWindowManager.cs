/*
 * Declares a contract for opening WPF windows identified by a string key, with an observable keyed
 * collection of window info and an event typed with WindowCreatedEventArgs for implementations to
 * raise. Each way of showing a window comes in two overloads, one with and one without a callback
 * that receives the Window.
 */
using System;
using System.Windows;
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Managers;

namespace Client.UI.Interfaces
{
    public interface IWindowManager
    {
        ObservableKeyedCollection<string, WindowInfo> WindowInfoCollection { get; }

        event EventHandler<WindowCreatedEventArgs> WindowCreated;

        /// <summary>
        /// The callback overload also accepts an owner window and a flag for activating a window
        /// that is already open, which the plain overload does not.
        /// </summary>
        void ShowWindow(Action<Window> windowAction, string windowKey,
            object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false,
            string referenceId = "", bool showMessage = true, Window owner = null, bool needToActivateIfAlreadyOpened = false);

        void ShowWindow(string windowKey, object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, 
            bool byPassPackageRequirement = false, string referenceId = "", bool showMessage = true, Window owner = null);

        /// <summary>
        /// Unlike ShowWindow, these overloads return an object, whose content the interface leaves
        /// to the implementation.
        /// </summary>
        object ShowWindowOnSeparateThread(Action<Window> windowAction, string windowKey,
            object dataContext = null, bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false,
            string referenceId = "");

        object ShowWindowOnSeparateThread(string windowKey, object dataContext = null,
            bool bShowNearMouse = false, bool isDialog = false, bool byPassPackageRequirement = false, string referenceId = "");
    }
}
