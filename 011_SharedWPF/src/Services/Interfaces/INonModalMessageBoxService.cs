/*
 * Contract for a message box that does not block the caller. Show returns nothing, so the caller
 * learns the chosen MessageBoxResult through the OnClose handler. By default it is centered on
 * screen with a single OK button.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;

namespace Shared.WPF.Services.Interfaces;

public interface INonModalMessageBoxService
{
    EventHandler<MessageBoxResult> OnClose { get; set; }

    void Show(string message, string title = "", MessageBoxButton messageBoxButtons = MessageBoxButton.OK, MessageBoxResult? defaultButton = null,
        ImageSource? image = null, MessageBoxOptions options = MessageBoxOptions.DefaultDesktopOnly,
        WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen, WindowTitleAlignment titleAlignment = WindowTitleAlignment.Left,
        bool? showActivated = null, Window? owner = null);
}
