/*
 * Saves and restores the settings of an equity order blotter window through the ExpandoObject used
 * for window state. GetState adds the query, predicate, flags, blotter type, title, a permission
 * check and the linked symbol colour to the base state. SetState reads them back with defaults,
 * rewrites a saved query for unknown-account blotters, and turns an order blotter with the default
 * query into the persisted type. The colour comes from the last editor event passed to Change, or
 * else from the colour string restored by SetState.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm.DataAnnotations;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress POCOViewModel builds a proxy at runtime, so the virtual properties below raise
    /// change notifications for bindings.
    /// </summary>
    [POCOViewModel]
    public class BlotterWindowViewModel : StateAwareViewModel
    {
        /// <summary>
        /// Default title, used at start and when restored state has no WindowTitle.
        /// </summary>
        private const  string baseTitle = "Equity Orders";
        public virtual string            WindowTitle     { get; set; } = baseTitle;
        public virtual InputBindingCollection       MyInputBindings   { get; set; }
        public virtual string            UpdateParamQuery { get; set; }
        public virtual bool              IsUnknownAccountBlotter { get; set; }
        public virtual RoutedEventArgs  ColorArgs { get; set; } 
        public virtual Color            SavedSymbolLinkedColor { get; set; }
        public virtual bool             IsFiltered{ get; set; }
        public virtual BlotterViewType  BlotterType { get; set; }
        public virtual string           Predicate { get; set; }

        public virtual bool IsAdminSavedState
        {
            get;
            set;
        }

        public BlotterWindowViewModel()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();

            Name = nameof(BlotterWindowViewModel);
        }

        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();

            state.query                     = UpdateParamQuery;
            state.Predicate                 = Predicate;
            state.IsFiltered                = IsFiltered;
            state.IsUnknownAccountBlotter   = IsUnknownAccountBlotter;
            state.BlotterType               = BlotterType;
            state.WindowTitle               = WindowTitle;
            // This saves the current result of the FilteredRecordsWindow permission check, not the
            // value of the IsAdminSavedState property.
            state.IsAdminSavedState         = PackageManager.Instance.CheckIsWindowAllowed("FilteredRecordsWindow");
            // The colour picked through Change is saved; with no pick, the restored
            // SavedSymbolLinkedColor, or null if none was restored.
            state.SymbolLinkedColor         = ((PopupColorEdit)ColorArgs?.Source)?.Color
                                              ?? (SavedSymbolLinkedColor != default(Color) ? SavedSymbolLinkedColor : (Color?)null);
            
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);

            IsFiltered                  = state.GetValueOrDefault<bool>("IsFiltered");
            IsUnknownAccountBlotter     = state.GetValueOrDefault<bool>("IsUnknownAccountBlotter");
            // BlotterType is set before the query branch because that branch and the later
            // promotion both test it; the saved number is read as a long and narrowed through int
            // into the enum.
            BlotterType                 = (BlotterViewType)(int)state.GetValueOrDefault<long>("BlotterType");
            WindowTitle                 = state.GetValueOrDefault("WindowTitle", baseTitle);
            IsAdminSavedState           = state.GetValueOrDefault("IsAdminSavedState", PackageManager.Instance.CheckIsWindowAllowed("FilteredRecordsWindow"));
            var updateParamQuery        = state.GetValueOrDefault("query", "");
            // A missing or empty query becomes "Default"; a saved non-empty query is kept as is
            // unless the blotter is the unknown-account type.
            if (string.IsNullOrEmpty(updateParamQuery))
            {
                updateParamQuery        = "Default";
            }
            else if (BlotterType == BlotterViewType.UnknowOrderBlotter)
            {
                // Accounts are grouped by booth and one clause is built per booth, joined by OR.
                // For example, booth B1 with accounts A and O'X gives "((NOT(ACCOUNT IN
                // ('A','O''X')) AND BOOTHID = 'B1' ))". Single quotes are doubled so values stay
                // inside their quoted literals.
                updateParamQuery        = $"({string.Join(" OR ", StaticData.Instance.CmbAccounts.GroupBy(x => x.GetValue<string>("Booth"), x => $@"'{x.GetValue<string>("Value")?.Replace("'", "''")}'").Select(y => $@"(NOT(ACCOUNT IN ({string.Join(",", y)})) AND BOOTHID = '{y.Key?.Replace("'", "''")}' )")  )})";
            }

            Predicate                = state.GetValueOrDefault<string>("Predicate");
            UpdateParamQuery = updateParamQuery;

            // An order blotter without its own query is restored as the persisted order blotter
            // type.
            if (BlotterType == BlotterViewType.OrderBlotter && updateParamQuery == "Default")
            {
                BlotterType             = BlotterViewType.OrderBlotterPersisted;
            }

            string linkedColor          = state.GetValueOrDefault<string>("SymbolLinkedColor");
            if (!string.IsNullOrEmpty(linkedColor))
            {
                // ColorConverter parses strings such as "#FFFF0000"; a string it cannot parse
                // throws, and nothing here catches it.
                SavedSymbolLinkedColor  = (Color)ColorConverter.ConvertFromString(linkedColor);
            }
        }

        /// <summary>
        /// GetState casts args.Source to PopupColorEdit, so only events raised by that editor may
        /// be passed in.
        /// </summary>
        public void Change(RoutedEventArgs args)
        {
            ColorArgs = args;
        }
    }
    
}
