/*
 * Backs a dialog for editing market ticker settings, one saved setting per ticker type. The
 * constructor fills the pick lists from the ticker XML, the installed fonts and fixed values.
 * Changing the ticker type goes through OnEditValueChanging, which compares the pending edits with
 * the stored setting and asks before discarding them. It then loads the chosen type's saved values
 * and symbols into Mktticker and SymbolList. SaveSettings validates, replaces the stored setting,
 * serializes it, adds or renames a button in the parent's collection, raises MktTickerChangeEvent
 * and closes the window, so it needs OnParentViewModelChanged to have supplied items and
 * TickerCommand first.
 */
using Client.Global.CustomCollections;
using Client.LibBO.DTOs;
using Client.Services.Interfaces;
using Client.Services.Services;
using Client.UI.CustomEvents;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Text;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The POCO attribute makes DevExpress generate a subclass that raises change notification for
    /// virtual auto-properties and calls OnParentViewModelChanged when ParentViewModel is set.
    /// </summary>
    [POCOViewModel]
    public class MktTickerSettingViewModel: ISupportParentViewModel
    {
        public virtual MktTickerSettings Mktticker { get; set; }
        public virtual ObservableCollection<SymbolData> SymbolList { get; set; }
        public virtual ObservableCollection<string> TTypes { get; set; }
        public ObservableCollection<ExpandoObject> FontSizeList { get; set; }
        public ObservableCollection<string> FontFamilyList { get; set; }
        public ObservableCollection<string> CalculationTypeList { get; set; }

        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// The null body is only the base implementation; the generated subclass overrides the
        /// getter to resolve the service, looking in parent views first.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBoxService { get { return null; } }

        /// <summary>
        /// Null until a MktTickerSettingWindowViewModel parent is set; SaveSettings reads it for
        /// the name check and to add or rename buttons.
        /// </summary>
        public ObservableKeyedCollection<string, BarButtonItem> items;
        public virtual object ParentViewModel { get; set; }
        public ICommand TickerCommand { get; set; }
        public virtual ObservableCollection<SymbolData> SelectedSymbols { get; set; }
        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        /// <summary>
        /// _lastSymbolHint is the newest request, _symbolSearching is the one being looked up, and
        /// _isSearchInprogress allows one lookup at a time.
        /// </summary>
        private string _lastSymbolHint = "";
        private string _symbolSearching = "";
        public virtual IList<SymbolLookupDetail> MruList { get; set; }
        private bool _isSearchInprogress = false;
        private bool _SelectAll;
        /// <summary>
        /// Captured on the constructing thread so SaveSettings can add the new button on that
        /// thread.
        /// </summary>
        Dispatcher GUIdispatcher;
        bool IsNew = false;
        public MktTickerSettingViewModel()
        {
            _logger.Info("{Class} : {Method}, Start loading Mkt Ticker setting window.", nameof(MktTickerSettingViewModel), nameof(MktTickerSettingViewModel));

            GUIdispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var lst = TickerXMLReader.Deserialize();
            TTypes = new ObservableCollection<string>();
            // TTypes always starts with "None", then the ticker names in file order.
            GetTickerTypes(lst);
            Mktticker = new MktTickerSettings();
            SymbolList = new ObservableCollection<SymbolData>();
            SelectedSymbols = new ObservableCollection<SymbolData>();
            FontSizeList = new ObservableCollection<ExpandoObject>();
            PopulateFontSizeList(FontSizeList);
            FontFamilyList = new ObservableCollection<string>();
            PopulateFontFamilyList(FontFamilyList);
            CalculationTypeList = new ObservableCollection<string>();
            CalculationTypeList.Add("Previous Day");
            CalculationTypeList.Add("Previous Tick");

            _logger.Info("{Class} : {Method}, Loaded successfully Mkt Ticker setting window.", nameof(MktTickerSettingViewModel), nameof(MktTickerSettingViewModel));
        }
            
        /// <summary>
        /// Coalesces fast typing: if the user types "A", "AB", "ABC" while "A" is being looked up,
        /// only _lastSymbolHint changes; when "A" finishes, the second continuation sees "ABC"
        /// differs and searches it, so "AB" is never looked up. MruList is assigned on the
        /// continuation's thread.
        /// </summary>
        public void SearchSymbol(string symbolHint)
        {
            if (symbolHint == null || symbolHint.Trim() == "")
                return;

            _lastSymbolHint = symbolHint.Trim();
            if (!_isSearchInprogress)
            {
                _isSearchInprogress = true;
                _symbolSearching = _lastSymbolHint;
                _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching).
                    ContinueWith(tsk => {
                        // Result rethrows if the lookup faulted; the flag is still cleared so
                        // later searches can start.
                        try
                        {
                            MruList = tsk.Result;
                        }
                        finally
                        {
                            _isSearchInprogress = false;
                        }
                    }).
                    ContinueWith(tsk => {
                        // This continuation runs even when the lookup faulted, so the newest hint
                        // is still retried.
                        if (_lastSymbolHint != _symbolSearching)
                        {
                            SearchSymbol(_lastSymbolHint);
                        }
                    });
            }
        }
        private void PopulateFontFamilyList(ObservableCollection<string> list)
        {
            // The font collection is disposed once the names are copied; "Default" stays first.
            using (InstalledFontCollection fontCol = new InstalledFontCollection())
            {
                list.Add("Default");
                foreach (System.Drawing.FontFamily f in fontCol.Families)
                {
                    list.Add(f.Name);
                }
            }
        }
        /// <summary>
        /// Produces 14 entries: Default (value 0), 8 to 12 in steps of 1, then 14, 16 … 28, since
        /// the loop stops before 29.
        /// </summary>
        private void PopulateFontSizeList(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("Default", 0, list);
            AddProperty("8", 8, list);
            AddProperty("9", 9, list);
            AddProperty("10", 10, list);
            AddProperty("11", 11, list);
            AddProperty("12", 12, list);
            for (int i = 14; i < 29; i += 2)
            {
                AddProperty(i.ToString(), i, list);
            }
        }

        /// <summary>
        /// Each entry is an ExpandoObject with DisplayMember and ValueMember keys, so a list
        /// control can bind the text and the numeric size by name.
        /// </summary>
        private void AddProperty(string val1, int Val2, ObservableCollection<ExpandoObject> list)
        {
            dynamic expando = new ExpandoObject();
            ((IDictionary<String, Object>)expando).Add("DisplayMember", val1);
            ((IDictionary<String, Object>)expando).Add("ValueMember", Val2);
            list.Add(expando);

        }
        /// <summary>
        /// If the parent is some other type, items and TickerCommand keep their previous values.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null)
            {
                return;
            }
            var parentwindow = ParentViewModel as MktTickerSettingWindowViewModel;
            if (parentwindow != null)
            {
                items = parentwindow.MktTickerList;
                TickerCommand = parentwindow.Command;
            }
        }
        private void GetTickerTypes(List<MktTickerType> lst)
        {
            this.TTypes.Add("None");
            foreach (MktTickerType ticker in lst)
            {
                this.TTypes.Add(ticker.TickerName);
            }
        }
        /// <summary>
        /// The getter returns the last value set, not a value recomputed from the rows; the setter
        /// pushes it to every row currently in SymbolList.
        /// </summary>
        public bool SelectAll
        {
            get
            {
                return _SelectAll;
            }
            set
            {
                _SelectAll = value;
                foreach (var item in this.SymbolList)
                {
                    item.Select = _SelectAll;
                }
            }
        }
        /// <summary>
        /// Copies Select and Symbol into new SymbolData objects so grid edits do not touch the
        /// setting passed in, and replaces SymbolList rather than clearing it.
        /// </summary>
        private void GetSymbolList(MktTickerSettings Mktsetts)
        {
            SymbolList = new ObservableCollection<SymbolData>();
            foreach (var item in Mktsetts.SymbolList)
            {
                var temp = new SymbolData();
                temp.Select = item.Select;
                temp.Symbol = item.Symbol;
                SymbolList.Add(temp);
            }
        }
        public void OnSelectedIndexChanged(RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Order matters: first protect unsaved edits of the old type, then load the new type, or a
        /// stored one, or a blank setting.
        /// </summary>
        public void OnEditValueChanging(EditValueChangingEventArgs e)
        {
            try
            {
                bool valuecheck = true;
                // A null OldValue matches no saved setting, so the switch goes ahead without the
                // check.
                var settingTostack = MktTickerSettingManager.Instance.Find(x => x.TickerType == e.OldValue?.ToString());
                if (settingTostack != null)
                {
                    valuecheck = ComparedataOnChangingValue(settingTostack);
                }
                if (valuecheck)
                {
                    // Uses the incoming value, since the binding may not have updated TickerType yet.
                    if (e.NewValue?.ToString() == "None")
                    {
                        Mktticker = new MktTickerSettings();
                        SymbolList.Clear();
                        return;
                    }
                    var Mktsetts = MktTickerSettingManager.Instance.Find(x => x.TickerType == e.NewValue?.ToString());
                    if (Mktsetts != null)
                    {
                        // Display values are copied onto the existing Mktticker instead of
                        // replacing it; TickerType is not copied here.
                        MktTickerSettings template = (MktTickerSettings)Mktsetts.Clone();
                        GetSymbolList(template);
                        Mktticker.SymbolForeground = template.SymbolForeground;
                        Mktticker.UpForeground = template.UpForeground;
                        Mktticker.DownForeground = template.DownForeground;
                        Mktticker.TickerName = template.TickerName;
                        Mktticker.FontFamily = template.FontFamily;
                        Mktticker.FontSize = template.FontSize;
                        Mktticker.CalculationType = template.CalculationType;
                    }
                    else
                    {
                        // A type with no saved setting starts blank, with TickerType set from the
                        // new value.
                        Mktticker = new MktTickerSettings();
                        Mktticker.TickerType = e.NewValue.ToString();
                        SymbolList.Clear();
                        return;
                    }
                }
                else
                {
                    // Restores the old type and cancels the edit so the editor keeps showing it.
                    Mktticker.TickerType = e.OldValue.ToString();
                    e.IsCancel = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the edit is not cancelled.
                _logger.Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Returns true when nothing compared has changed, otherwise asks the user. Only the three
        /// colors, the name and the symbols are compared; font family, font size and calculation
        /// type are not. Any answer other than No counts as agreeing to discard.
        /// </summary>
        private bool ComparedataOnChangingValue(MktTickerSettings Oldsettings)
        {
            _logger.Info("{Class} : {Method}, Start comparing old settings with new one.", nameof(MktTickerSettingViewModel), nameof(ComparedataOnChangingValue));

            if (Oldsettings.SymbolForeground == Mktticker.SymbolForeground &&
                Oldsettings.DownForeground == Mktticker.DownForeground &&
                Oldsettings.UpForeground == Mktticker.UpForeground &&
                Oldsettings.TickerName == Mktticker.TickerName &&
                ListCompare(Oldsettings.SymbolList,this.SymbolList.ToList()))
            {
                return true;
            }
            else
            {
                var value = MessageBoxService.ShowMessage("Changes for the tickertype (" + Oldsettings.TickerType + ") will be lost, Are you sure you want to change the type?", "Error", MessageButton.YesNo, MessageIcon.Error);
                return (value == MessageResult.No) ? false : true;
            }
        }
        /// <summary>
        /// Compares position by position, so [A, B] against [B, A] returns false even with the same
        /// Select flags.
        /// </summary>
        public bool ListCompare(List<SymbolData> Oldlist, List<SymbolData> Newlist)
        {
            if (Oldlist.Count != Newlist.Count)
                return false;

            for (int i = 0; i < Oldlist.Count; i++)
            {
                if (Oldlist[i].Select != Newlist[i].Select ||
                    Oldlist[i].Symbol != Newlist[i].Symbol)
                        return false;
            }
            return true;
        }
        /// <summary>
        /// obj is the window to close. Each failed validation shows a message and returns before
        /// anything is stored.
        /// </summary>
        public void SaveSettings(object obj)
        {
            MktTickerSettings Mktsetts;
            try
            {
                // The stored setting is a clone, not the object the dialog keeps editing.
                Mktsetts = (MktTickerSettings)Mktticker.Clone();
                foreach (var item in items) {
                    // A name counts as taken only if a button for a different ticker type shows
                    // it, so re-saving a type under its own name passes.
                    if (item.CommandParameter.ToString() != Mktsetts.TickerType && item.Content.Equals(Mktticker.TickerName))
                    {
                        MessageBoxService.ShowMessage("Ticker name already Exist!", "Error", MessageButton.OK, MessageIcon.Error);
                        return;
                    }
                }
                bool isDisplayValueChanged = false;
                if (Mktticker.TickerType == "None")
                {
                    MessageBoxService.ShowMessage("Please select the ticker type!!", "Error", MessageButton.OK, MessageIcon.Error);
                    return;
                }
                else if (SymbolList.Count == 0)
                {
                    MessageBoxService.ShowMessage("Please provide the symbol(s) list", "Error", MessageButton.OK, MessageIcon.Error);
                    return;
                }
                else if (SymbolList.GroupBy(x => x.Symbol).Any(x => x.Count() > 1))
                {
                    MessageBoxService.ShowMessage("Please remove duplicate symbols from entered list.", "Warning", MessageButton.OK, MessageIcon.Warning);
                    return;
                }

                // At least one row must be selected and carry a symbol; unselected rows are still
                // saved below.
                bool isSymbol = false;
                foreach (SymbolData sd in SymbolList)
                {
                    if (sd.Select && !string.IsNullOrEmpty(sd.Symbol))
                        isSymbol = true;
                }
                if (!isSymbol)
                {
                    MessageBoxService.ShowMessage("Please select the symbol(s) from the list", "Error", MessageButton.OK, MessageIcon.Error);
                    return;
                }
                // ToList makes a new list, but it holds the same SymbolData objects shown in the
                // grid.
                Mktsetts.SymbolList = SymbolList.ToList();


                // A blank name falls back to the ticker type.
                if (String.IsNullOrWhiteSpace(Mktsetts.TickerName))
                    Mktsetts.TickerName = Mktsetts.TickerType;

                // Only one setting is kept per TickerType: the old one is removed before the new
                // one is added. isDisplayValueChanged reflects only the three colors.
                var temp = MktTickerSettingManager.Instance.Find(x => x.TickerType == Mktsetts.TickerType);
                if (temp != null)
                {
                    if (temp.SymbolForeground != Mktsetts.SymbolForeground ||
                        temp.UpForeground != Mktsetts.UpForeground ||
                        temp.DownForeground != Mktsetts.DownForeground)
                        isDisplayValueChanged = true;
                    MktTickerSettingManager.Instance.Remove(temp);
                    IsNew = false;
                }
                else
                    IsNew = true;
                MktTickerSettingManager.Instance.Add(Mktsetts);
                MktTickerSettingManager.Serialize();

                // New types get a button whose CommandParameter is the ticker type, which is how
                // later lookups and renames match it.
                if (IsNew)
                {
                    BarButtonItem item = new BarButtonItem();
                    item.Content = Mktsetts.TickerName;
                    item.Glyph = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/Notes_16x16.png"));
                    item.Command = TickerCommand;
                    item.CommandParameter = Mktsetts.TickerType;
                    
                    if (GUIdispatcher != null)
                    {
                        GUIdispatcher.Invoke(() => {
                            items.Add(item);
                        });
                    }
                }
                else
                {
                    // For an existing type, only the caption of the matching button changes.
                    foreach (var item in items)
                    {
                        if (item.CommandParameter.ToString() == Mktsetts.TickerType)
                            item.Content = Mktsetts.TickerName;
                    }
                }
                // Listeners get the saved setting and whether its colors changed.
                MktTickerChangeEvent.Instance.RaiseEvent(Mktsetts, isDisplayValueChanged);
                (obj as ThemedWindow).Close();

                _logger.Info("{Class} : {Method}, Mkt ticker settings saved.", nameof(MktTickerSettingViewModel), nameof(SaveSettings));

            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Selected rows are copied first, so the removal loop does not enumerate SelectedSymbols
        /// while grid selection may change as rows disappear.
        /// </summary>
        public void DeleteRow()
        {
            List<SymbolData> TempSymbolList = new List<SymbolData>();
            foreach (SymbolData item in SelectedSymbols)
            {
                TempSymbolList.Add(item);
            }
            foreach (SymbolData tickerSymbol in TempSymbolList)
            {
                this.SymbolList.Remove(tickerSymbol);
            }
            _logger.Info("{Class} : {Method}, Removed Symbol from the list.", nameof(MktTickerSettingViewModel), nameof(DeleteRow));
        }
        public void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                DeleteRow();
        }
        /// <summary>
        /// Moves the grid to the next row on every call; this method does not check which key was
        /// pressed.
        /// </summary>
        public void OnPreviewKeyDown(object sender)
        {
            if (sender == null)
                return;
            TableView tv = sender as TableView;
            tv.MoveNextRow();
        }

    }
}
