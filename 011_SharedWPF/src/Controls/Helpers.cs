/*
 * Declares a cancellation event handler delegate and a struct pairing a key gesture with its
 * shortcut text.
 */
using System.Windows.Input;

namespace Shared.WPF.Controls;

public delegate void CanceledEventHandler(object sender, CancelledEventArgs e);

public struct MyKeyGesturesData
{
    public ModifierKeys _modifiers;

    public Key _key;

    public string _ShortCut;
}
