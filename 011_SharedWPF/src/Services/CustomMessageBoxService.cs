/*
 * Shows a themed message box and logs both the message and the user's choice. Show converts the
 * DevExpress MVVM button, icon and default-result values to their WPF MessageBox counterparts,
 * displays the box, then converts the WPF result back.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Shared.WPF.Services.Interfaces;
using System.Reflection;
using System.Windows;

namespace Shared.WPF.Services
{
    public sealed class CustomMessageBoxService : DXMessageBoxService,
        ICustomMessageBoxService
    {
        /// <summary>
        /// Holds the most recent selection; each Show call overwrites it.
        /// </summary>
        private MessageResult _messageResult;

        /// <summary>
        /// With only text and caption given, the box has an OK button and an error icon.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, 
            MessageButton button = MessageButton.OK,
            MessageIcon icon = MessageIcon.Error, 
            MessageResult defaultResult = MessageResult.OK)
        {
            _logger.Info("Message: {messageBoxText}, Available selections: {button}", 
                messageBoxText, button);

            _messageResult = ShowThemedMessageBox(messageBoxText, caption, button, icon,
                defaultResult);

            _logger.Info("User selected: {messageResult}", _messageResult);
            return _messageResult;
        }

        private MessageResult ShowThemedMessageBox(string messageBoxText, string caption,
            MessageButton button, MessageIcon icon, MessageResult defaultResult)
        {
            var messageBoxButton = MessageBoxEnumsConverter.ToMessageBoxButton(button);
            var messageBoxImage = MessageBoxEnumsConverter.ToMessageBoxImage(icon);
            // The default result is converted to a nullable WPF result and passed as the box's
            // default choice.
            MessageBoxResult? messageBoxResult = 
                MessageBoxEnumsConverter.ToMessageBoxResult(defaultResult);

            // The cast selects the overload that takes a Window owner, which is passed as null.
            return MessageBoxEnumsConverter.ToMessageResult(ThemedMessageBox.Show((Window)null,
                caption, messageBoxText, messageBoxButton,
                messageBoxResult, messageBoxImage));
        }

        /// <summary>
        /// The logger is named after the assembly that contains this class, not after the calling
        /// application.
        /// </summary>
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);
    }
}
