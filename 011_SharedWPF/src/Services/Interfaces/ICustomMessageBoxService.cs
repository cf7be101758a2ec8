/*
 * Modal message box contract that returns the chosen MessageResult. It shows an error icon and an
 * OK button by default.
 */
using DevExpress.Mvvm;

namespace Shared.WPF.Services.Interfaces;

public interface ICustomMessageBoxService
{
    MessageResult Show(string messageBoxText, string caption, MessageButton button = MessageButton.OK, MessageIcon icon = MessageIcon.Error, MessageResult defaultResult = MessageResult.OK);
}
