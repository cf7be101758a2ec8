/*
 * Shows a DevExpress themed message box without blocking the caller and reports the chosen button
 * through the OnClose callback. Show builds a new window, hooks its Closed event, lets
 * SetUiCommands add one button per result, then opens it modelessly. Each button's command unhooks
 * the Closed handler before reporting its own result and closing the window, so OnClose fires once
 * with that result. Closing the window any other way fires OnClose once with
 * MessageBoxResult.None.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shared.WPF.Services.Interfaces;

namespace Shared.WPF.Services;

public class NonModalMessageBoxService : INonModalMessageBoxService
{
    /// <summary>
    /// The window from the latest Show call; each call replaces it. SetUiCommands reads it, so it
    /// must be set before the buttons are added.
    /// </summary>
    private ThemedMessageBoxWindow? _messageBox;

    /// <summary>
    /// Called once per shown box; the second argument is the clicked button's result, or None when
    /// the window is closed without a button.
    /// </summary>
    public EventHandler<MessageBoxResult>? OnClose { get; set; }

    public void Show(string message,
        string title = "",
        MessageBoxButton messageBoxButtons = MessageBoxButton.OK,
        MessageBoxResult? defaultButton = null,
        ImageSource? image = null,
        MessageBoxOptions options = MessageBoxOptions.None,
        WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterOwner,
        WindowTitleAlignment titleAlignment = WindowTitleAlignment.Left,
        bool? showActivated = null,
        Window? owner = null)
    {
        _messageBox = new ThemedMessageBoxWindow
        {
            Text = message,
            Title = title ?? "",
            Image = image,
            Owner = owner,
            WindowStartupLocation = windowStartupLocation,
            TitleAlignment = titleAlignment,
            ShowGlow = false,
            UseGlowColors = false,
            FlowDirection = FlowDirection.LeftToRight,
            TextAlignment = TextAlignment.Left,
            Topmost = false
        };

        // Subscribed before the buttons exist so that a close without a button still reports None;
        // a button command removes this handler first to avoid a second report.
        _messageBox.Closed += MessageBoxOnClosed;

        SetUiCommands(messageBoxButtons, defaultButton);

        // When null, the window keeps its own ShowActivated default.
        if (showActivated.HasValue)
        {
            _messageBox.ShowActivated = showActivated.Value;
        }

        _messageBox.Show();
    }

    /// <summary>
    /// Sender is null here, while a button click passes its UICommand instead, which lets a handler
    /// tell the two cases apart.
    /// </summary>
    private void MessageBoxOnClosed(object? sender, EventArgs e)
    {
        OnClose?.Invoke(null, MessageBoxResult.None);
    }

    private void SetUiCommands(MessageBoxButton messageButton, MessageBoxResult? defaultButton)
    {
        var commands = new List<UICommand>();
        // Each case adds buttons in display order, and a button is marked default only when
        // defaultButton matches its result, so a null defaultButton leaves none marked.
        switch (messageButton)
        {
            case MessageBoxButton.OK:
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.OK,
                    Caption = "OK",
                    IsDefault = defaultButton == MessageBoxResult.OK
                });
                break;
            case MessageBoxButton.OKCancel:
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.OK,
                    Caption = "OK",
                    IsDefault = defaultButton == MessageBoxResult.OK
                });
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.Cancel,
                    Caption = "Cancel",
                    IsCancel = true,
                    IsDefault = defaultButton == MessageBoxResult.Cancel
                });
                break;
            case MessageBoxButton.YesNoCancel:
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.Yes,
                    Caption = "Yes",
                    IsDefault = defaultButton == MessageBoxResult.Yes
                });
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.No,
                    Caption = "NO",
                    IsDefault = defaultButton == MessageBoxResult.No
                });
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.Cancel,
                    Caption = "Cancel",
                    IsCancel = true,
                    IsDefault = defaultButton == MessageBoxResult.Cancel
                });
                break;
            case MessageBoxButton.YesNo:
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.Yes,
                    Caption = "Yes",
                    IsDefault = defaultButton == MessageBoxResult.Yes
                });
                commands.Add(new UICommand
                {
                    Tag = MessageBoxResult.No,
                    Caption = "NO",
                    IsDefault = defaultButton == MessageBoxResult.No
                });
                break;
            // Any other value throws before the window is shown, though the window has already
            // been created and hooked.
            default:
                throw new ArgumentOutOfRangeException(nameof(messageButton), messageButton, null);
        }

        // Captured as a local so each button closes the window it was built for, even if a later
        // Show call replaces the field.
        var messageBox = _messageBox!;
        foreach (var uiCommand in commands)
        {
            uiCommand.Placement = Dock.Right;
            uiCommand.Command = new DelegateCommand<CancelEventArgs>(_ =>
            {
                messageBox.Closed -= MessageBoxOnClosed;
                // The Tag holds the MessageBoxResult set in the switch, so the cast yields that
                // button's result.
                OnClose?.Invoke(uiCommand, (MessageBoxResult)uiCommand.Tag);
                messageBox.Close();
            });
            _messageBox!.DialogButtons.Add(uiCommand);
        }
    }
}
