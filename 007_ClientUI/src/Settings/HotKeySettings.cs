/*
 * Holds six application-wide shortcuts, each a MyKeyGestures object kept in the base class's
 * property store and registered with Init through a getter. The four cancel-order setters pass the
 * incoming displayString through ShortcutTextBackwardCompatibility.TextBackwardCompatibility
 * before storing the object. MinimizeAll and RestoreAll store their value as given. Resetting
 * rewrites the stored objects in place, so no setter runs and the compatibility mapping is not
 * applied to the reset text.
 */
using Client.Global.Helper;
using Client.UI.BackwardCompatibility;

namespace Client.UI.Settings
{
    /// <summary>
    /// This class stores the current user's global hot key options and is saved in the window Settings XML.
    /// It inherits from EditableBindableBase, which will initialize the all field
    /// </summary>
    public class HotKeySettings : EditableBindableBase
    {
        /// <summary>
        ///     Initializes a new instance of HotKeySettings class.
        /// </summary>
        public HotKeySettings()
        {
            // The constructor assigns through the setters, so the four cancel defaults pass
            // through the compatibility mapping. The same values are repeated in
            // ResetShortcutKeys, so a changed default has to be made in both places.
            CancelAllOrder = new MyKeyGestures { key = System.Windows.Input.Key.J, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Cancel All Orders", ShortCut = "Alt + J" };
            CancelBuyOrder = new MyKeyGestures { key = System.Windows.Input.Key.K, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Cancel All Buy Orders", ShortCut = "Alt + K" };
            CancelSellOrder = new MyKeyGestures { key = System.Windows.Input.Key.O, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Cancel All Sell Orders", ShortCut = "Alt + O" };
            CancelShortOrder = new MyKeyGestures { key = System.Windows.Input.Key.P, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Cancel All Short Orders", ShortCut = "Alt + P" };
            MinimizeAll = new MyKeyGestures { key = System.Windows.Input.Key.M, modifiers = System.Windows.Input.ModifierKeys.Control, displayString = "Minimize All", ShortCut = "Control + M" };
            RestoreAll = new MyKeyGestures { key = System.Windows.Input.Key.R, modifiers = System.Windows.Input.ModifierKeys.Control, displayString = "Restore All", ShortCut = "Control + R" };
            
            // This class derives from the non-generic EditableBindableBase and has no settings
            // struct, so Init receives only the getters and no NewItem factory.
            Init(new()
            {
                () => CancelAllOrder,
                () => CancelBuyOrder,
                () => CancelSellOrder,
                () => CancelShortOrder,
                () => MinimizeAll,
                () => RestoreAll
             });
        }

        #region function and property
        /// <summary>
        /// To reset the all value to default value
        /// </summary>
        public void ResetDefaultValue()
        {
            // Shortcuts are the only settings here, so a full reset is just ResetShortcutKeys.
            ResetShortcutKeys();
        }

        /// <summary>
        /// Reset Shortcut keys
        /// </summary>
        public void ResetShortcutKeys()
        {
            // Fields are set on the objects already in the store, keeping the references handed to
            // Init. The displayString literals are written directly, bypassing the compatibility
            // mapping that the setters apply.
            CancelAllOrder.key = System.Windows.Input.Key.J;
            CancelAllOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            CancelAllOrder.displayString = "Cancel All Orders";
            CancelAllOrder.ShortCut = "Alt + J";

            CancelBuyOrder.key = System.Windows.Input.Key.K;
            CancelBuyOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            CancelBuyOrder.displayString = "Cancel All Buy Orders";
            CancelBuyOrder.ShortCut = "Alt + K";

            CancelSellOrder.key = System.Windows.Input.Key.O;
            CancelSellOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            CancelSellOrder.displayString = "Cancel All Sell Orders";
            CancelSellOrder.ShortCut = "Alt + O";

            CancelShortOrder.key = System.Windows.Input.Key.P;
            CancelShortOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            CancelShortOrder.displayString = "Cancel All Short Orders";
            CancelShortOrder.ShortCut = "Alt + P";

            MinimizeAll.key = System.Windows.Input.Key.M;
            MinimizeAll.modifiers = System.Windows.Input.ModifierKeys.Control;
            MinimizeAll.displayString = "Minimize All";
            MinimizeAll.ShortCut = "Control + M";
          
            RestoreAll.key = System.Windows.Input.Key.R;
            RestoreAll.modifiers = System.Windows.Input.ModifierKeys.Control;
            RestoreAll.displayString = "Restore All";
            RestoreAll.ShortCut = "Control + R";

        }

        public MyKeyGestures CancelAllOrder
        {
            get => GetValue<MyKeyGestures>();
            set
            {
                // The mapping writes back into the caller's object before SetValue stores it, so
                // the instance passed in is changed as well. The value must be non-null, since its
                // displayString is read.
                value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString);
                SetValue(value);
            }
        }

        public MyKeyGestures CancelBuyOrder
        {
            get => GetValue<MyKeyGestures>();
            set
            {
                value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString);
                SetValue(value);
            }
        }

        public MyKeyGestures CancelSellOrder
        {
            get => GetValue<MyKeyGestures>();
            set
            {
                value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString);
                SetValue(value);
            }
        }

        public MyKeyGestures CancelShortOrder
        {
            get => GetValue<MyKeyGestures>();
            set
            {
                value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString);
                SetValue(value);
            }
        }

        /// <summary>
        /// MinimizeAll and RestoreAll have no compatibility mapping and store the value unchanged.
        /// </summary>
        public MyKeyGestures MinimizeAll
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }

        public MyKeyGestures RestoreAll
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }

        #endregion
    }
}
