/*
 * Shows themed DevExpress message boxes for view models and logs each message with its offered
 * buttons, then the option the user picked. ShowMessage calls the DevExpress ShowMessage extension
 * with this service as the target. Show wraps ShowThemedMessageBox, which finds an owner window,
 * converts the MVVM enums to their WPF counterparts, shows the box and converts the result back.
 */
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using NLog;
using Client.UI.Interfaces;

namespace Client.UI.Services;

public sealed class CustomMessageBoxService : DXMessageBoxService, ICustomMessageBoxService
{
    public static readonly DependencyProperty SetMessageBoxOwnerCustomProperty = DependencyProperty.Register("SetMessageBoxCustomOwner", typeof(bool), typeof(DXMessageBoxService), new PropertyMetadata(true));
    private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

    private MessageResult _messageResult;

    /// <summary>
    /// Reads and writes the inherited SetMessageBoxOwnerProperty, so it mirrors the flag that
    /// ShowThemedMessageBox checks.
    /// </summary>
    public bool SetMessageBoxCustomOwner
    {
        get
        {
            return (bool)GetValue(SetMessageBoxOwnerProperty);
        }
        set
        {
            SetValue(SetMessageBoxOwnerProperty, value);
        }
    }

    public MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon) => MessageBoxServiceExtensions.ShowMessage(this, messageBoxText, caption, button, icon);

    public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
    {
        _logger.Info("Message:{messageText} Options:{button}", messageBoxText, button);
        // The result is kept in _messageResult, which each call overwrites, and is also written to
        // the second log entry.
        _messageResult = ShowThemedMessageBox(messageBoxText, caption, button, icon, defaultResult);
        _logger.Info("Message:{messageText} OptionSelected:{messageResult}", messageBoxText, _messageResult);
        return _messageResult;
    }
    private MessageResult ShowThemedMessageBox(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
    {
        // Owner stays null when owner setting is off, when nothing is attached, or when the
        // attached object is itself a Window; otherwise it is the window containing the attached
        // element.
        Window owner = null;
        if (SetMessageBoxOwner && AssociatedObject != null)
        {
            DependencyObject associatedObject = AssociatedObject;
            if (!(associatedObject is Window))
            {
                owner = Window.GetWindow(associatedObject);
            }
        }
        MessageBoxButton button2 = MessageBoxEnumsConverter.ToMessageBoxButton(button);
        MessageBoxImage icon2 = MessageBoxEnumsConverter.ToMessageBoxImage(icon);
        MessageBoxResult? defaultResult2 = MessageBoxEnumsConverter.ToMessageBoxResult(defaultResult);
        // The box is centred on the owner with a left-aligned title.
        return MessageBoxEnumsConverter.ToMessageResult(ThemedMessageBox.Show(owner, caption, messageBoxText, button2, defaultResult2, icon2, false, MessageBoxOptions.None, WindowStartupLocation.CenterOwner, WindowTitleAlignment.Left, null));
    }
}
