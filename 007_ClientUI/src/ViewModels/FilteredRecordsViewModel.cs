/*
 * Builds a two-level tree of booths and their accounts from the static account list and, on a
 * double-click, opens an order blotter or position window filtered to the clicked row. The
 * constructor groups the accounts into Data by their Booth value, then ApplyRoles reads which of
 * the four target windows the user may open. RowDoubleClick chooses one of four Open methods,
 * first from the clicked image column and otherwise from the list view that raised the event and
 * the configured double-click command. Each Open method builds a filter string from the row and
 * passes it, with a title, to the view model of the window it has just shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using Client.Global.Extensions;
using Client.UI.Managers;
using Client.Global.CustomCollections;
using System.Dynamic;
using NLog;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using Client.UI.Settings;
using Client.UI.Data;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// Holds the booth tree bound to the two list views and the permission flags that gate every
    /// double-click action; the flags only reflect the last ApplyRoles call.
    /// </summary>
    [POCOViewModel]
    public class FilteredRecordsViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Keyed by booth ID through the key selector passed in the constructor, so Data[boothID]
        /// reaches a booth row directly; each FilteredRecords holds that booth's accounts as its
        /// child rows.
        /// </summary>
        public ObservableKeyedCollection<string, FilteredRecords> Data { get; set; }
        /// <summary>
        /// Taken from the shared settings; RowDoubleClick compares its CommandForDblClick with
        /// "OpenOrder" and "OpenPosition", so any other value means a double-click outside the
        /// image columns opens nothing.
        /// </summary>
        public virtual FilteredRecordsWindowSettings FRWindowSettings { get; set; }
        /// <summary>
        /// The four permission flags are set by ApplyRoles, and each one is checked in
        /// RowDoubleClick before the matching window is opened.
        /// </summary>
        public bool IsPositionAllowed { get; set; }
        public bool IsBlotterAllowed { get; set; }
        public bool IsOptionPositionAllowed { get; set; }
        public bool IsOptionBlotterAllowed { get; set; }
        public FilteredRecordsViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Filtered Records View Window.", nameof(FilteredRecordsViewModel), nameof(FilteredRecordsViewModel));
            FRWindowSettings = Managers.Settings.Instance.FilteredRecordsWindowSettings;
            // Each source row is an ExpandoObject that is read by the keys Booth, Name and ID.
            ReadOnlyKeyedObservableCollection<string, ExpandoObject> allAccounts = StaticData.Instance.CmbAccounts;
            Data = new ObservableKeyedCollection<string, FilteredRecords>(x => x.Name);
            foreach (ExpandoObject dr in allAccounts)
            {
                // A missing Booth value yields an empty string, which the next check skips, so
                // accounts without a booth never appear in the tree.
                string boothID = dr.GetValueOrDefault<string>("Booth", "");
                if (!string.IsNullOrEmpty(boothID))
                {
                    // The first account of a booth creates its group and later accounts reuse it;
                    // for example, rows (B1,A1), (B1,A2) and (B2,A3) give booth B1 with A1 and A2,
                    // and booth B2 with A3.
                    if (!Data.Contains(boothID))
                    {
                        Data.Add(new FilteredRecords
                        {
                            Name = boothID,
                            Accounts = new ObservableCollection<Account>()
                        });
                    }

                    // An account is appended each time it appears in the source, with no check for
                    // a repeated ID.
                    Data[boothID].Accounts.Add(new Account()
                    {
                        BoothID = boothID,
                        Name = dr.GetValue<string>("Name"),
                        ID = dr.GetValue<string>("ID")
                    });
                }
            }
            // Permissions are read once, after the tree is built.
            ApplyRoles();
        }

        /// <summary>
        /// Asks PackageManager about each window by the same name that the Open methods later pass
        /// to ShowWindowOnSeparateThread.
        /// </summary>
        public void ApplyRoles()
        {
            IsBlotterAllowed = PackageManager.Instance.CheckIsWindowAllowed("BlotterWindow");
            IsPositionAllowed = PackageManager.Instance.CheckIsWindowAllowed("PositionScreen");
            IsOptionBlotterAllowed = PackageManager.Instance.CheckIsWindowAllowed("BlotterOptionTradeWindow");
            IsOptionPositionAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionPositionWindow");
        }
        /// <summary>
        /// Image-column clicks are tried first, then the list-view rules; the first branch that
        /// matches opens its window and all other branches are skipped.
        /// </summary>
        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            // Only left-button double-clicks on rows with a non-negative handle are handled.
            if (e.ChangedButton == MouseButton.Left && e.HitInfo.RowHandle >= 0)
            {
                // FieldName is matched against the image property names shared by FilteredRecords
                // and Account. When the permission flag is false, the click is not stopped here
                // but falls through to the list-view rules below.
                if (((TreeListViewHitInfo)e.HitInfo)?.Column?.FieldName == "BlotterImg" && IsBlotterAllowed)
                {
                    // GetRow returns either a FilteredRecords booth row or an Account child row;
                    // each Open method branches on that type and does nothing for any other type.
                    OpenFilteredBlotter(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                }
                else if (((TreeListViewHitInfo)e.HitInfo)?.Column?.FieldName == "PositionImg" && IsPositionAllowed)
                {
                    OpenFilteredPosition(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                }
                else if (((TreeListViewHitInfo)e.HitInfo)?.Column?.FieldName == "OptionBlotterImg" && IsOptionBlotterAllowed)
                {
                    OpenFilteredOptionBlotter(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                }
                else if (((TreeListViewHitInfo)e.HitInfo)?.Column?.FieldName == "OptionPositionImg" && IsOptionPositionAllowed)
                {
                    OpenFilteredOptionPosition(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                }
                else if (((FrameworkElement)(e.OriginalSource as TreeListView))?.Name == "equityListView" && FRWindowSettings.CommandForDblClick == "OpenOrder" && IsBlotterAllowed)
                    OpenFilteredBlotter(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                else if (((FrameworkElement)(e.OriginalSource as TreeListView))?.Name == "equityListView" && FRWindowSettings.CommandForDblClick == "OpenPosition" && IsPositionAllowed)
                    OpenFilteredPosition(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                else if (((FrameworkElement)(e.OriginalSource as TreeListView))?.Name == "optionListView" && FRWindowSettings.CommandForDblClick == "OpenOrder" && IsOptionBlotterAllowed)
                    OpenFilteredOptionBlotter(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
                else if (((FrameworkElement)(e.OriginalSource as TreeListView))?.Name == "optionListView" && FRWindowSettings.CommandForDblClick == "OpenPosition" && IsOptionPositionAllowed)
                    OpenFilteredOptionPosition(e.Source.DataControl.GetRow(e.HitInfo.RowHandle));
            }
        }

        /// <summary>
        /// An account row gets a filter on that single account ID, while a booth row gets a filter
        /// on the booth ID plus an IN list of all of its account IDs from Data.
        /// </summary>
        public void OpenFilteredBlotter(object row)
        {
            string Constraint = "";
            if (row is Account)
            {
                var account = row as Account;
                // For example, ID O'Brien gives "(Account = 'O''Brien' ) ".
                Constraint = "(Account = '" + EscapeQuotes(account.ID) + "' ) ";
                // The window is shown first, and its view model is then configured through the
                // returned object.
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("BlotterWindow");
                // Here Predicate and UpdateParamQuery both receive the account filter, whereas the
                // booth branch below puts only the booth name in Predicate.
                if (clientWindow != null)
                {
                    (clientWindow as BlotterWindowViewModel).Predicate = Constraint;
                    (clientWindow as BlotterWindowViewModel).BlotterType = BlotterViewType.FilteredOrderBlotter;
                    (clientWindow as BlotterWindowViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as BlotterWindowViewModel).IsFiltered = true;
                    (clientWindow as BlotterWindowViewModel).WindowTitle = $"Equity Orders - [ Firm-{account.BoothID} , Account-{account.Name} ]";
                }
            }
            else if (row is FilteredRecords)
            {
                FilteredRecords record = row as FilteredRecords;
                string accountStr = GetBoothAccounts(record.Name);
                // For example, booth B1 with accounts A1 and A2 gives "(BoothID = 'B1')  AND
                // (Account IN ( 'A1' , 'A2' ))".
                Constraint = $"(BoothID = '{EscapeQuotes(record.Name)}')  AND (Account IN ( {accountStr} ))";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("BlotterWindow");
                if (clientWindow != null)
                {
                    (clientWindow as BlotterWindowViewModel).Predicate = record.Name;
                    (clientWindow as BlotterWindowViewModel).BlotterType = BlotterViewType.FilteredOrderBlotter;
                    (clientWindow as BlotterWindowViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as BlotterWindowViewModel).IsFiltered = true;
                    (clientWindow as BlotterWindowViewModel).WindowTitle = $"Equity Orders - [ Firm-{record.Name} ]";
                }
            }
        }

        /// <summary>
        /// Uses the same two filter shapes as OpenFilteredBlotter, and also passes the firm, the
        /// account IDs and the filter as FilteredQuery to the position view model.
        /// </summary>
        public void OpenFilteredPosition(object row)
        {
            string Constraint = "";
            if (row is Account)
            {
                var account = row as Account;
                Constraint = "(Account = '" + EscapeQuotes(account.ID) + "' ) ";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("PositionScreen");
                // For a single account, FirmAccounts is a one-item list holding the raw, unescaped
                // ID.
                if (clientWindow != null)
                {
                    (clientWindow as PositionScreenViewModel).PositionViewType = PositionViewType.FilteredPosition;
                    (clientWindow as PositionScreenViewModel).Predicate = Constraint;
                    (clientWindow as PositionScreenViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as PositionScreenViewModel).SelectedFirm = account.BoothID;
                    (clientWindow as PositionScreenViewModel).FirmAccounts = new List<string>() { account.ID };
                    (clientWindow as PositionScreenViewModel).FilteredQuery = Constraint;
                    (clientWindow as PositionScreenViewModel).IsFiltered = true;
                    (clientWindow as PositionScreenViewModel).WindowTitle = $"Equity Position Summary - [ Firm-{account.BoothID} , Account-{account.Name} ]";
                }
            }
            else if (row is FilteredRecords)
            {
                FilteredRecords record = row as FilteredRecords;
                string accountStr = GetBoothAccounts(record.Name);
                Constraint = $"(BoothID = '{EscapeQuotes(record.Name)}') AND (Account IN ( {accountStr} ))";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("PositionScreen");
                // FirmAccounts gets every account ID of the booth from GetBoothAccountsList, while
                // Predicate again holds only the booth name.
                if (clientWindow != null)
                {
                    (clientWindow as PositionScreenViewModel).PositionViewType = PositionViewType.FilteredPosition;
                    (clientWindow as PositionScreenViewModel).Predicate = record.Name;
                    (clientWindow as PositionScreenViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as PositionScreenViewModel).SelectedFirm = record.Name;
                    (clientWindow as PositionScreenViewModel).FirmAccounts = GetBoothAccountsList(record.Name);
                    (clientWindow as PositionScreenViewModel).FilteredQuery = Constraint;
                    (clientWindow as PositionScreenViewModel).IsFiltered = true;
                    (clientWindow as PositionScreenViewModel).WindowTitle = $"Equity Position Summary - [ Firm-{record.Name} ]";
                }
            }
        }

        /// <summary>
        /// Mirrors OpenFilteredBlotter, but targets BlotterOptionTradeWindow with the option order
        /// blotter type and an option title.
        /// </summary>
        public void OpenFilteredOptionBlotter(object row)
        {
            #region Option
            string Constraint = "";
            if (row is Account)
            {
                var account = row as Account;
                Constraint = "(Account = '" + EscapeQuotes(account.ID) + "' ) ";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("BlotterOptionTradeWindow");
                if (clientWindow != null)
                {
                    (clientWindow as BlotterOptionTradeWindowViewModel).Predicate = Constraint;
                    (clientWindow as BlotterOptionTradeWindowViewModel).BlotterType = BlotterViewType.FilteredOptionOrderBlotter;
                    (clientWindow as BlotterOptionTradeWindowViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as BlotterOptionTradeWindowViewModel).IsFiltered = true;
                    (clientWindow as BlotterOptionTradeWindowViewModel).WindowTitle = $"Option Orders - [ Firm-{account.BoothID} , Account-{account.Name} ]";
                }
            }
            else if (row is FilteredRecords)
            {
                FilteredRecords record = row as FilteredRecords;
                string accountStr = GetBoothAccounts(record.Name);
                Constraint = $"(BoothID = '{EscapeQuotes(record.Name)}')  AND (Account IN ( {accountStr} ))";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("BlotterOptionTradeWindow");
                if (clientWindow != null)
                {
                    (clientWindow as BlotterOptionTradeWindowViewModel).Predicate = record.Name;
                    (clientWindow as BlotterOptionTradeWindowViewModel).BlotterType = BlotterViewType.FilteredOptionOrderBlotter;
                    (clientWindow as BlotterOptionTradeWindowViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as BlotterOptionTradeWindowViewModel).IsFiltered = true;
                    (clientWindow as BlotterOptionTradeWindowViewModel).WindowTitle = $"Option Orders - [ Firm-{record.Name} ]";
                }
            }
            #endregion
        }

        /// <summary>
        /// Mirrors OpenFilteredPosition, but targets OptionPositionWindow with the option filtered
        /// position type and an option title.
        /// </summary>
        public void OpenFilteredOptionPosition(object row)
        {
            #region Option
            string Constraint = "";
            if (row is Account)
            {
                var account = row as Account;
                Constraint = "(Account = '" + EscapeQuotes(account.ID) + "' ) ";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("OptionPositionWindow");
                if (clientWindow != null)
                {
                    (clientWindow as OptionPositionWindowViewModel).PositionViewType = PositionViewType.OptionFilteredPosition;
                    (clientWindow as OptionPositionWindowViewModel).Predicate = Constraint;
                    (clientWindow as OptionPositionWindowViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as OptionPositionWindowViewModel).SelectedFirm = account.BoothID;
                    (clientWindow as OptionPositionWindowViewModel).FirmAccounts = new List<string>() { account.ID };
                    (clientWindow as OptionPositionWindowViewModel).FilteredQuery = Constraint;
                    (clientWindow as OptionPositionWindowViewModel).IsFiltered = true;
                    (clientWindow as OptionPositionWindowViewModel).WindowTitle = $"Option Position Summary - [ Firm-{account.BoothID} , Account-{account.Name} ]";
                }
            }
            else if (row is FilteredRecords)
            {
                FilteredRecords record = row as FilteredRecords;
                string accountStr = GetBoothAccounts(record.Name);
                Constraint = $"(BoothID = '{EscapeQuotes(record.Name)}') AND (Account IN ( {accountStr} ))";
                var clientWindow = WindowManager.Instance.ShowWindowOnSeparateThread("OptionPositionWindow");
                if (clientWindow != null)
                {
                    (clientWindow as OptionPositionWindowViewModel).PositionViewType = PositionViewType.OptionFilteredPosition;
                    (clientWindow as OptionPositionWindowViewModel).Predicate = record.Name;
                    (clientWindow as OptionPositionWindowViewModel).UpdateParamQuery = Constraint;
                    (clientWindow as OptionPositionWindowViewModel).SelectedFirm = record.Name;
                    (clientWindow as OptionPositionWindowViewModel).FirmAccounts = GetBoothAccountsList(record.Name);
                    (clientWindow as OptionPositionWindowViewModel).FilteredQuery = Constraint;
                    (clientWindow as OptionPositionWindowViewModel).IsFiltered = true;
                    (clientWindow as OptionPositionWindowViewModel).WindowTitle = $"Option Position Summary - [ Firm-{record.Name} ]";
                }
            }
            #endregion
        }

        /// <summary>
        /// Doubles each single quote so that the value stays inside a quoted literal in the filter
        /// string. A null value stays null, and string concatenation and interpolation render it as
        /// nothing, giving ''.
        /// </summary>
        private static string EscapeQuotes(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Quotes and escapes each account ID of the booth and joins them with " , ", so A1 and A2
        /// become "'A1' , 'A2'". A booth with no accounts gives an empty string and so "IN (  )".
        /// </summary>
        private string GetBoothAccounts(string currBoothID)
        {
            return "" + string.Join(" , ", Data[currBoothID].Accounts.Select(Account => "'" + EscapeQuotes(Account.ID) + "'")) + "";
        }
        /// <summary>
        /// Returns the plain IDs, unquoted and unescaped, in Accounts order, for the FirmAccounts
        /// property of the position view models.
        /// </summary>
        private List<string> GetBoothAccountsList(string currBoothID) => Data[currBoothID]?.Accounts?.Select(Account => Account.ID)?.ToList();
        /// <summary>
        /// Clearing Data empties the collection bound to the tree views.
        /// </summary>
        public void Closing()
        {
            _logger.Info("{Class} : {Method}, Shutting down the Position window.", nameof(FilteredRecordsViewModel), nameof(Closing));
            Data.Clear();
        }
        public void Onload() { }
    }
    /// <summary>
    /// Booth-level row of the tree; Name holds the booth ID and is also the key in Data, and
    /// Accounts holds the child rows. The image properties supply pack URIs for the image columns
    /// whose FieldNames RowDoubleClick matches.
    /// </summary>
    public class FilteredRecords : BindableBase
    {
        #region String Literals
        private string _BoothID;
        /// <summary>
        /// Both position columns share one default image, and both blotter columns share another.
        /// </summary>
        private string _posImg = "pack://application:,,,/Client.UI;component/Images/posicon.png";
        private string _blotterImg = "pack://application:,,,/Client.UI;component/Images/0.png";
        private string _optionPositionImg = "pack://application:,,,/Client.UI;component/Images/posicon.png";
        private string _optionBlotterImg = "pack://application:,,,/Client.UI;component/Images/0.png";
        #endregion

        #region Assessors
        public ObservableCollection<Account> Accounts { get; set; }
        public string Name
        {
            get => _BoothID;
            set
            {
                // SetValue from BindableBase stores the value and raises the change notification
                // only when the value differs from the current one; the same pattern is used by
                // every setter below.
                if (_BoothID != value)
                    SetValue(ref _BoothID, value);
            }
        }
        public string BlotterImg
        {
            get => _blotterImg;
            set
            {
                if (_blotterImg != value)
                    SetValue(ref _blotterImg, value);
            }
        }
        public string PositionImg
        {
            get => _posImg;
            set
            {
                if (_posImg != value)
                    SetValue(ref _posImg, value);
            }
        }
        public string OptionBlotterImg
        {
            get => _optionBlotterImg;
            set
            {
                if (_optionBlotterImg != value)
                    SetValue(ref _optionBlotterImg, value);
            }
        }
        public string OptionPositionImg
        {
            get => _optionPositionImg;
            set
            {
                if (_optionPositionImg != value)
                    SetValue(ref _optionPositionImg, value);
            }
        }
        #endregion
    }

    /// <summary>
    /// Leaf row under a booth. ID is used in the filters and in FirmAccounts, Name only in window
    /// titles, and BoothID in titles and in SelectedFirm. It carries the same image properties as
    /// FilteredRecords, so the image columns work on both levels.
    /// </summary>
    public class Account : BindableBase
    {
        #region String Literals
        private string _Name;
        private string _ID;
        private string _BoothID;
        private string _posImg = "pack://application:,,,/Client.UI;component/Images/posicon.png";
        private string _blotterImg = "pack://application:,,,/Client.UI;component/Images/0.png";
        private string _optionPositionImg = "pack://application:,,,/Client.UI;component/Images/posicon.png";
        private string _optionBlotterImg = "pack://application:,,,/Client.UI;component/Images/0.png";
        #endregion

        #region Assessors
        public string Name
        {
            get => _Name;
            set
            {
                if (_Name != value)
                    SetValue(ref _Name, value);
            }
        }
        public string ID
        {
            get => _ID;
            set
            {
                if (_ID != value)
                    SetValue(ref _ID, value);
            }
        }
        public string BoothID
        {
            get => _BoothID;
            set
            {
                if (_BoothID != value)
                    SetValue(ref _BoothID, value);
            }
        }
        public string BlotterImg
        {
            get => _blotterImg;
            set
            {
                if (_blotterImg != value)
                    SetValue(ref _blotterImg, value);
            }
        }
        public string PositionImg
        {
            get => _posImg;
            set
            {
                if (_posImg != value)
                    SetValue(ref _posImg, value);
            }
        }
        public string OptionBlotterImg
        {
            get => _optionBlotterImg;
            set
            {
                if (_optionBlotterImg != value)
                    SetValue(ref _optionBlotterImg, value);
            }
        }
        public string OptionPositionImg
        {
            get => _optionPositionImg;
            set
            {
                if (_optionPositionImg != value)
                    SetValue(ref _optionPositionImg, value);
            }
        }
        #endregion
    }
}
