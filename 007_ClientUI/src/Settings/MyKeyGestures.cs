/*
 * Wraps one keyboard shortcut as an editable settings object. Key, modifiers and the ShortCut
 * label live in the MyKeyGesturesData currentData struct and are written through UpdateValue,
 * while displayString is a plain auto-property outside that struct. Init receives no children and
 * no default factory, and the edit overrides only forward to the base class.
 */
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Client.Global.Helper;
using System.ComponentModel;
using Client.Global;

namespace Client.UI.Settings
{
    public class MyKeyGestures : EditableBindableBase<MyKeyGesturesData> , INotifyPropertyChanged
    {
        public MyKeyGestures()
        {
            Init(null, null);
        }

        public Key key {
            get { return currentData._key; }
            set { UpdateValue(ref currentData._key, value); }
        }

        public ModifierKeys modifiers {
            get { return currentData._modifiers; }
            set { UpdateValue(ref currentData._modifiers, value); }
        }

        /// <summary>
        /// Builds a new WPF KeyGesture on every read. The KeyGesture constructor throws for
        /// combinations it does not support, such as a letter key with ModifierKeys.None.
        /// </summary>
        public KeyGesture ToKeyGesture {
            get { return new KeyGesture(key, modifiers); }
        }

        public string displayString { get; set; }

        public string ShortCut
        {
            get { return currentData._ShortCut; }
            set {
                UpdateValue(ref currentData._ShortCut, value);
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
