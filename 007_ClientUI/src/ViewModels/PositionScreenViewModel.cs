/*
 * View model for the equity positions window that saves and restores its title and symbol-linked
 * colour with the window layout. SetState reads the saved title, signals a missing position
 * sub-state with UpdateParamQuery "Default", and parses a saved colour string. GetState writes the
 * title and the current colour back. Change records the colour picker's event so that GetState can
 * read the picker's colour.
 */
using Client.Communication;
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core.Native;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class PositionScreenViewModel : StateAwareViewModel
    {
        /// <summary>
        /// Initial title; SetState replaces it with the saved one or its own fallback text.
        /// </summary>
        private const string baseTitle = "Equity Positions";
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual string WindowTitle { get; set; } = baseTitle;

        public PositionScreenViewModel()
        {
            // Shortcuts are taken from the shared hotkey manager once, at construction.
            this.MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
            Name = nameof(PositionScreenViewModel);
            FirmAccounts = new List<string>();
        }

        public virtual string UpdateParamQuery { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual Color SavedSymbolLinkedColor { get; set; }
        public virtual bool IsFiltered { get; set; }
        public virtual string SelectedFirm { get; set; }
        public virtual string FilteredQuery { get; set; }
        public virtual PositionViewType PositionViewType { get; set; }
        public virtual string Predicate { get; set; }
        public virtual List<string> FirmAccounts { get; set; }

        public override ExpandoObject GetState()
        {
            // The base state is extended with dynamic members, so the stored keys are WindowTitle
            // and SymbolLinkedColor.
            dynamic state = base.GetState();
            state.WindowTitle = WindowTitle;
            // The colour is read from the picker control that raised the last Change event; if no
            // change happened this session, the restored SavedSymbolLinkedColor is saved, or null
            // if none was restored.
            state.SymbolLinkedColor = (ColorArgs?.Source as DevExpress.Xpf.Editors.PopupColorEdit)?.Color
                ?? (SavedSymbolLinkedColor != default(Color) ? SavedSymbolLinkedColor : (Color?)null);
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // A missing title falls back to this literal, which differs from baseTitle.
            WindowTitle = ((ExpandoObject)state).GetValueOrDefault(nameof(WindowTitle), "Equity Postion Summary");
            // With no saved "PositionViewModel" sub-state the inner view has nothing to restore,
            // so "Default" is signalled instead.
            if (((ExpandoObject)state).GetValueOrDefault<ExpandoObject>(nameof(PositionViewModel), null) == null)
            {
                UpdateParamQuery = "Default";
            }
            var colorCode = ((ExpandoObject)state).GetValueOrDefault<string>("SymbolLinkedColor", null);
            if (!string.IsNullOrEmpty(colorCode))
            {
                // ConvertFromString accepts strings such as "#FF336699" or named colours; an
                // unrecognised string throws. A colour equal to default(Color) is treated as none
                // by GetState.
                SavedSymbolLinkedColor = (Color)ColorConverter.ConvertFromString(colorCode);
            }
        }

        /// <summary>
        /// Called for the picker's change event; only the args are kept, and GetState reads the
        /// colour from their Source.
        /// </summary>
        public void Change(RoutedEventArgs args)
        {
            ColorArgs = args;
        }
    }
}
