/*
 * Wraps DevExpress SpinEventArgs in a routed-event argument so that spin data can travel with a
 * WPF routed event.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace Client.UI.Controls
{
    public class SpinRoutedEventArgs : RoutedEventArgs
    {
        public SpinEventArgs SpinArgs { get; }

        public SpinRoutedEventArgs(RoutedEvent routedEvent, object source, SpinEventArgs spinArgs)
            : base(routedEvent, source)
        {
            SpinArgs = spinArgs;
        }
    }
}
