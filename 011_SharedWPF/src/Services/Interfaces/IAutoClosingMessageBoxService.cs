/*
 * Message box contract whose dialog closes on its own after a timeout, which is five seconds
 * unless one is given.
 */
using DevExpress.Mvvm;

namespace Shared.WPF.Services.Interfaces;

public interface IAutoClosingMessageBoxService
{
    MessageResult Show(string text, string caption, MessageButton button = MessageButton.OK, MessageResult defaultResult = MessageResult.OK, int timeoutInSeconds = 5);
}
