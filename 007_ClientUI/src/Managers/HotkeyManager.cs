using Client.UI.CustomEvents;
using Client.UI.Data;
using Client.UI.Settings;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Client.UI.Managers
{
    /// <summary>
    /// Builds key bindings from the shortcut properties of the general settings and from the order
    /// hot keys.
    /// </summary>
    public class HotkeyManager
    {
        private static HotkeyManager Manager;
        private AppShortCutCommand cmd;
        
       public static HotkeyManager Instance
        {
            get{ 
                // Has no lock, so concurrent first access can create two instances.
                if (Manager == null)
                    if (Manager == null) Manager = new HotkeyManager();
                    
                return Manager;
            }
        }
        HotkeyManager()
        {
        }

        public InputBindingCollection AppShortCuts
        {
            get
            {
                // Every read builds a fresh collection and a new command.
                return GetAppShortCuts();
            } 
        }
        public InputBindingCollection GetAppShortCuts()
        {
            var ShortCuts = new InputBindingCollection();
            cmd = new AppShortCutCommand();
            var GSettings = Settings.Instance.GeneralSettings;
            
            foreach (PropertyDescriptor item in TypeDescriptor.GetProperties(typeof(GeneralSettings)))
            {
                // Properties that are not MyKeyGestures give null here, yet a binding is still
                // added with a null source.
                var LoopShortCutKey = item.GetValue(GSettings) as MyKeyGestures;
                KeyBinding splitKey = new KeyBinding();
                // Key and modifiers are bound, not copied, so edits to the gesture object apply to
                // the binding.
                BindingOperations.SetBinding(splitKey, KeyBinding.KeyProperty, new Binding("key") { Source = LoopShortCutKey });
                BindingOperations.SetBinding(splitKey, KeyBinding.ModifiersProperty, new Binding("modifiers") { Source = LoopShortCutKey });
                BindingOperations.SetBinding(splitKey, KeyBinding.CommandProperty, new Binding("AppHotKeyCommand") { Source = cmd });
                // The gesture's display string goes to the command as its parameter to name which
                // shortcut fired.
                BindingOperations.SetBinding(splitKey, KeyBinding.CommandParameterProperty, new Binding("displayString") { Source = LoopShortCutKey });
                ShortCuts.Add(splitKey);
            }

            ShortCuts.AddRange(GetOrderHotKeys("GlobalShortcut"));
            return ShortCuts;
        }

        /// <summary>
        /// One binding per order hot key of the shortcut settings, each sending "GlobalShortcut" to
        /// ActionManager with the key type and the gesture; the quick entry and Level II views add
        /// their view model, which takes the gesture instead.
        /// </summary>
        public InputBindingCollection GetOrderHotKeys(string keyType, object viewModel = null)
        {
            var hotKeys = new InputBindingCollection();
            foreach (var gesture in Settings.Instance.ShortcutHotKeysSettings.HotKeyGesturesList)
            {
                var args = viewModel == null ? new object[] { keyType, gesture } : new object[] { keyType, gesture, viewModel };
                // Key and modifiers are set one by one: a KeyGesture built from both would refuse
                // a key without a modifier.
                hotKeys.Add(new KeyBinding
                {
                    Key = gesture.key,
                    Modifiers = gesture.modifiers,
                    Command = ActionManager.Instance.PerformActionCommand,
                    CommandParameter = new CommandInfo { Command = "GlobalShortcut", Args = args }
                });
            }
            return hotKeys;
        }
    }
}
