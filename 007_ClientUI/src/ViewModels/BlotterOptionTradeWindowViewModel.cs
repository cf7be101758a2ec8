/*
 * Backs the option orders blotter window: it holds the window's title, filter, query and blotter
 * type, and saves and restores them as an ExpandoObject on top of the base state. GetState writes
 * these values and SetState reads them back, filling in defaults for missing keys, so a window
 * restored from old or empty state still opens as a usable option order blotter.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Client.UI.Windows;
using DevExpress.Mvvm.DataAnnotations;
using System.Dynamic;
using Client.UI.Managers;
using Client.UI.Data;
using Client.UI.Views;
using Client.Global;
using Client.Global.Extensions;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class BlotterOptionTradeWindowViewModel : StateAwareViewModel
    {
        #region Properties
        private const string baseTitle = "Option Orders";

        public virtual string WindowTitle { get; set; } = baseTitle;
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual string UpdateParamQuery { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual Color SavedSymbolLinkedColor { get; set; }
        public virtual bool IsFiltered { get; set; }
        public virtual BlotterViewType BlotterType { get; set; }
        public virtual string Predicate { get; set; }
        public virtual bool IsAdminSavedState { get; set; }
        #endregion

        #region ctor
        public BlotterOptionTradeWindowViewModel()
        {
            // Takes the shortcut bindings from the HotkeyManager singleton when the view model is
            // built.
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
            Name = "BlotterOptionTradeWindowViewModel";
        }
        #endregion

        #region Public methods
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            state.IsFiltered = IsFiltered;
            state.BlotterType = BlotterType;
            state.query = UpdateParamQuery;
            state.Predicate = Predicate;
            state.WindowTitle = WindowTitle;
            // The saved flag comes from the package permission check at save time, not from the
            // IsAdminSavedState property.
            state.IsAdminSavedState = PackageManager.Instance.CheckIsWindowAllowed("FilteredRecordsWindow");
            state.BlotterType = BlotterType;
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            IsFiltered = state.GetValueOrDefault("IsFiltered", false);
            // The default is a long (0L), and the value is cast to int and then to the enum, so a
            // missing key gives enum value 0.
            BlotterType = (BlotterViewType)((int)state.GetValueOrDefault("BlotterType", 0L));
            WindowTitle = state.GetValueOrDefault("WindowTitle", "Orders");
            // A missing key falls back to the current permission check.
            IsAdminSavedState = state.GetValueOrDefault("IsAdminSavedState", PackageManager.Instance.CheckIsWindowAllowed("FilteredRecordsWindow"));
            var query = state.GetValueOrDefault<string>("query", null);
            if (string.IsNullOrEmpty(query))
                query = "Default";
            Predicate = state.GetValueOrDefault<string>("Predicate", null);
            UpdateParamQuery = query;
            // For example, state with no query and a None blotter type restores as
            // OptionOrderBlotterPersisted with query "Default".
            if (BlotterType == BlotterViewType.None && query == "Default")
            {
                BlotterType = BlotterViewType.OptionOrderBlotterPersisted;
            }
        }

        public void Change(RoutedEventArgs args)
        {

        }
        #endregion
    }
}
