/*
 * Holds a keyboard shortcut (a key, its modifier keys and a shortcut text) as an editable bindable
 * object. The key, modifier and shortcut values are kept in the base class's currentData and
 * written through UpdateValue. ToKeyGesture turns the current key and modifiers into a WPF
 * KeyGesture. The edit methods only forward to the base class.
 */
using Shared.WPF.Extensions;
using System.ComponentModel;
using System.Windows.Input;

namespace Shared.WPF.Controls
{
    public class MyKeyGestures : EditableBindableBase<MyKeyGesturesData>, INotifyPropertyChanged
    {
        public MyKeyGestures()
        {
            Init(null, null);
        }
        public Key key
        {
            get
            {
                return currentData._key;
            }
            set
            {
                UpdateValue<Key>(ref currentData._key, value);
            }
        }
        public ModifierKeys modifiers
        {
            get
            {
                return currentData._modifiers;
            }
            set
            {
                UpdateValue<ModifierKeys>(ref currentData._modifiers, value);
            }
        }
        /// <summary>
        /// A new KeyGesture is built on every read. WPF's constructor throws NotSupportedException
        /// when the key and modifier pair is not a valid gesture, for example a letter key with no
        /// modifier.
        /// </summary>
        public KeyGesture ToKeyGesture
        {
            get
            {
                return new KeyGesture(key, modifiers);
            }
        }
        /// <summary>
        /// Kept on this object itself, not in currentData like the other values.
        /// </summary>
        public string displayString { get; set; }
        public string ShortCut 
        {
            get
            {
                return currentData._ShortCut;
            }
            set 
            {
                UpdateValue<string>(ref currentData._ShortCut, value);
                RaisePropertyChanged("ShortCut");
            }
        }
        public override void BeginEdit()
        {
            base.BeginEdit();
        }
        public override void CancelEdit()
        {
            base.CancelEdit();
        }
        public override void EndEdit()
        {
            base.EndEdit();
        }
    }
}
