/*
 * Window view model that exposes the application's shortcut bindings and saves a symbol-linked
 * colour with the window state. Change stores the latest routed event from a colour editor, and
 * GetState turns it into the saved colour. SetState parses a saved colour string back into
 * SavedSymbolLinkedColor, which GetState falls back on when no editor change has been made.
 */
using Client.Global.Extensions;
using Client.UI.Managers;
using Client.UI.ViewModels;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class TnSWindowViewModel : StateAwareViewModel
    {
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual Color SavedSymbolLinkedColor { get; set; }

        public TnSWindowViewModel()
        {
            // The shortcut bindings are fetched once, at construction.
            this.MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
            this.Name = "TnSWindowViewModel";
        }

        public void Change(RoutedEventArgs args)
        {
            ColorArgs = args;
        }

        public override ExpandoObject GetState()
        {
            dynamic binding = base.GetState();
            // Only a change raised by a PopupColorEdit yields a colour; any other source, or no
            // change since load, saves the restored SavedSymbolLinkedColor, or null if none was
            // restored.
            binding.SymbolLinkedColor = this.ColorArgs?.Source is DevExpress.Xpf.Editors.PopupColorEdit ? (object)((DevExpress.Xpf.Editors.PopupColorEdit)this.ColorArgs.Source).Color : SavedSymbolLinkedColor != default(Color) ? SavedSymbolLinkedColor : null;           
            return binding;
        }


        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // A missing or empty value leaves SavedSymbolLinkedColor at default. A value such as
            // "#FFFF0000" parses to opaque red; default(Color), with all channels zero, counts as
            // unset in GetState.
            var color = state.GetValueOrDefault("SymbolLinkedColor", (string)null);
            if (!string.IsNullOrEmpty(color))
            {
                SavedSymbolLinkedColor = (Color)ColorConverter.ConvertFromString(color);
            }
        }
    }
}
