/*
 * Extends MyKeyGestures with an order message, a hot key name and a mode, each kept in a backing
 * field through SetValue(ref ...), and can copy itself.
 */
using System;
using Client.UI.Data;

namespace Client.UI.Settings
{
    public class HotKeyGesture : MyKeyGestures, ICloneable
    {
        public BindableOEMessage OEData { get => _OEData; set => SetValue(ref _OEData, value); }
        public string HotKeyName { get=> _HotKeyName; set => SetValue(ref _HotKeyName, value); }
        public string Mode { get=> _Mode; set => SetValue(ref _Mode, value); }
        private BindableOEMessage _OEData;
        private string _Mode;
        private string _HotKeyName;

        public HotKeyGesture()
        {

        }
        /// <summary>
        /// Copies the gesture fields directly and clones OEData through its own Clone, so the copy
        /// gets a separate message. OEData must be non-null, or the call throws.
        /// </summary>
        public object Clone()
        {
            return new HotKeyGesture
            {
                Mode=this.Mode,
                HotKeyName=this.HotKeyName,
                ShortCut = this.ShortCut,
                modifiers = this.modifiers,
                key = this.key,
                displayString = this.displayString,
                OEData=(BindableOEMessage)this.OEData.Clone()
            };
        }
    }
}
