/*
 * Backs the option positions window and carries its title through the save and restore cycle
 * inherited from StateAwareViewModel. The constructor loads the app shortcuts from HotkeyManager
 * and starts an empty firm account list. GetState adds the title to the base state, and SetState
 * restores it, with a fallback when none is stored.
 */
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Dynamic;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress generates a runtime subclass of this POCO class, so the virtual properties below
    /// raise change notifications.
    /// </summary>
    [POCOViewModel]
    public class OptionPositionWindowViewModel : StateAwareViewModel
    {
        private const string baseTitle = "Option Positions";

        public virtual string WindowTitle { get; set; } = "Option Positions";

        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual string UpdateParamQuery { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual Color SavedSymbolLinkedColor { get; set; }

        public virtual bool IsFiltered { get; set; }
        public virtual string SelectedFirm { get; set; }
        public virtual string FilteredQuery { get; set; }
        public virtual PositionViewType PositionViewType { get; set; }
        public virtual string Predicate { get; set; }

        public virtual List<string> FirmAccounts { get; set; }

        public OptionPositionWindowViewModel()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();

            Name = "OptionPositionWindowViewModel";

            FirmAccounts = new List<string>();
        }

        public override ExpandoObject GetState()
        {
            // Typing the state as dynamic lets new fields be added to the ExpandoObject by name.
            dynamic res = base.GetState();

                res.WindowTitle = WindowTitle;

            return res;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);

                WindowTitle = state.GetValueOrDefault("WindowTitle", "Option Postion Summary");

            // The query is set to "Default" only when the nested state is missing or null.
            if (state.GetValueOrDefault<ExpandoObject>("OptionPositionViewModel", null) == null)
            {
                UpdateParamQuery = "Default";
            }
        }

        public void Change(RoutedEventArgs args)
        {
        }
    }
}
