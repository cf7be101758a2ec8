/*
 * Shows DevExpress themed message boxes without blocking the caller, and logs each message. Show
 * builds the window and calls SetUiCommands to add one button command per MessageBoxButton choice,
 * then opens the window modelessly and returns at once. A chosen button is reported through the
 * static OnClose handler, with the clicked UICommand as sender and its MessageBoxResult, before
 * the window closes. Every box shares that one handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using NLog;

namespace Client.UI.Services
{
    public static class NonModalMessageBoxService
    {
        private static readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Public static field shared by all boxes; each subscriber receives results from every
        /// box, with no way to tell them apart except the sender command.
        /// </summary>
        public static EventHandler<MessageBoxResult> OnClose;

        /// <summary>
        /// Returns before the user answers, so the answer arrives only through OnClose.
        /// </summary>
        public static void Show(string message, string title = "", MessageBoxButton messageBoxButtons = MessageBoxButton.OK, MessageBoxResult? defaultButton = null, ImageSource image = null, MessageBoxOptions options = MessageBoxOptions.DefaultDesktopOnly, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen, WindowTitleAlignment titleAlignment = WindowTitleAlignment.Left, bool? showActivated = null, Window owner = null)
        {
            ThemedMessageBoxWindow messageBox = new ThemedMessageBoxWindow
            {
                Text = message,
                Title = (title ?? ""),
                Image = image,
                Owner = owner,
                WindowStartupLocation = windowStartupLocation,
                TitleAlignment = titleAlignment,
                ShowGlow = false,
                UseGlowColors = false,
                FlowDirection = FlowDirection.LeftToRight,
                TextAlignment = TextAlignment.Left,
                Topmost =  false
            };      
            // Buttons are built before the window is shown, so an unknown button value throws here
            // and no window opens.
            SetUiCommands(messageBox, messageBoxButtons, defaultButton);
            // ShowActivated keeps the window's default unless a value is passed.
            if (showActivated.HasValue)
            {
                messageBox.ShowActivated = showActivated.Value;
            }
            _logger.Info("Non Modal Message : {messageText}", message);
            // Show rather than ShowDialog keeps the window modeless.
            messageBox.Show();
        }

        static void SetUiCommands(ThemedMessageBoxWindow messageBox, MessageBoxButton messageButton, MessageBoxResult? defaultButton)
        {
            List<UICommand> uiCommands = new List<UICommand>();
            switch (messageButton)
            {
                case MessageBoxButton.OK:
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.OK,
                        Caption = "OK",
                        IsDefault = defaultButton == MessageBoxResult.OK
                    });
                    break;
                case MessageBoxButton.OKCancel:
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.OK,
                        Caption = "OK",
                        IsDefault = defaultButton == MessageBoxResult.OK
                    });
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.Cancel,
                        Caption = "Cancel",
                        IsCancel = true,
                        IsDefault = defaultButton == MessageBoxResult.Cancel
                    });
                    break;
                case MessageBoxButton.YesNoCancel:
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.Yes,
                        Caption = "Yes",
                        IsDefault = defaultButton == MessageBoxResult.Yes
                    });
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.No,
                        Caption = "NO",
                        IsDefault = defaultButton == MessageBoxResult.No
                    });
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.Cancel,
                        Caption = "Cancel",
                        IsCancel = true,
                        IsDefault = defaultButton == MessageBoxResult.Cancel
                    });
                    break;
                case MessageBoxButton.YesNo:
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.Yes,
                        Caption = "Yes",
                        IsDefault = defaultButton == MessageBoxResult.Yes
                    });
                    uiCommands.Add(new UICommand
                    {
                        Tag = MessageBoxResult.No,
                        Caption = "NO",
                        IsDefault = defaultButton == MessageBoxResult.No
                    });
                    break;
                default:
                    // Only the four WPF button sets are supported.
                    throw new ArgumentOutOfRangeException(nameof(messageButton), messageButton, null);
            }
            foreach (UICommand uiCommand in uiCommands)
            {
                // All buttons are placed on the right, in the order they were added.
                uiCommand.Placement = System.Windows.Controls.Dock.Right;
                uiCommand.Command = new DelegateCommand<CancelEventArgs>(
                    (e)=>
                    {
                        // Each lambda captures its own uiCommand, because foreach gives every
                        // iteration a fresh variable, so the reported result matches the clicked
                        // button. For example, clicking "NO" raises OnClose with
                        // MessageBoxResult.No.
                        OnClose?.Invoke(uiCommand, (MessageBoxResult) uiCommand.Tag);                       
                        // The window closes only after the handler has run.
                        messageBox.Close();
                    });
                messageBox.DialogButtons.Add(uiCommand);
            }
        }
    }
}
