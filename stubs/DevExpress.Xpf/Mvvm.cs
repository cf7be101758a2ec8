// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: the WPF-typed part of DevExpress.Mvvm.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace DevExpress.Mvvm
{
    public class UICommand
    {
        public object Caption { get; set; }
        public ICommand Command { get; set; }
        public bool IsCancel { get; set; }
        public bool IsDefault { get; set; }
        public Dock Placement { get; set; }
        public object Tag { get; set; }
    }

    public static class MessageBoxServicePlatformExtensions
    {
        public static MessageBoxResult Show(this IMessageBoxService service, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var result = service.Show(messageBoxText, caption, MessageBoxEnumsConverter.ToMessageButton(button),
                MessageBoxEnumsConverter.ToMessageIcon(icon), MessageBoxEnumsConverter.ToMessageResult(defaultResult));
            return MessageBoxEnumsConverter.ToMessageBoxResult(result) ?? MessageBoxResult.None;
        }
    }
}
