/*
 * Holds a WPF key, its modifier keys and a shortcut string as mutable public fields.
 */
using System.Windows.Input;

namespace Client.UI.Settings
{
    public struct MyKeyGesturesData
    {
        public ModifierKeys _modifiers;

        public Key _key;

        public string _ShortCut;
    }
}
