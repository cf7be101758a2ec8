/*
 * Validates the strike, expiry and put/call cells of a DevExpress grid that lists ComplexOrder
 * legs. It checks each leg against an option chain collection and against the other legs. On
 * Loaded it captures the grid's leg collection. If legs exist but no chain data has arrived yet,
 * it disables the view behind a loading panel, and OnCollectionChanged re-enables it once a
 * non-empty chain is assigned. ValidateCell publishes its outcome through the HasValidationError
 * and ErrorMessage dependency properties. Modify-order mode skips validation altogether.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.XtraEditors.DXErrorProvider;

namespace Client.UI.Behaviors
{
    public class ComplexTicketTableDataValidationBehavior : Behavior<TableView>
    {
        public ObservableCollection<OptionChainData> OptionChainDataCollection
        {
            get { return (ObservableCollection<OptionChainData>)GetValue(OptionChainDataCollectionProperty); }
            set { SetValue(OptionChainDataCollectionProperty, value); }
        }

        public bool HasValidationError
        {
            get { return (bool)GetValue(HasValidationErrorProperty); }
            set { SetValue(HasValidationErrorProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public bool IsModifyOrder
        {
            get { return (bool)GetValue(IsModifyOrderProperty); }
            set { SetValue(IsModifyOrderProperty, value); }
        }

        public bool ShowStrikePxMultipleOfHalfOnly
        {
            get { return (bool)GetValue(ShowStrikePxMultipleOfHalfOnlyProperty); }
            set { SetValue(ShowStrikePxMultipleOfHalfOnlyProperty, value); }
        }


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.ValidateCell += AssociatedObject_ValidateCell;
            AssociatedObject.CellValueChanged += AssociatedObject_CellValueChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.ValidateCell -= AssociatedObject_ValidateCell;
            AssociatedObject.CellValueChanged -= AssociatedObject_CellValueChanged;
        }

        /// <summary>
        /// Refreshes the whole grid rather than one row, because editing one leg can change whether
        /// another leg counts as a duplicate.
        /// </summary>
        private void AssociatedObject_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            AssociatedObject.Grid.RefreshData();
        }

        /// <summary>
        /// Property-changed callback for ShowStrikePxMultipleOfHalfOnly; before attachment
        /// AssociatedObject is null and nothing is refreshed.
        /// </summary>
        private static void RefreshData(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (d as ComplexTicketTableDataValidationBehavior).AssociatedObject;
            if (obj is not null)
                obj.Grid.RefreshData();
        }
        /// <summary>
        /// Returns early until Loaded has captured a non-empty leg list, or in modify mode. Only
        /// cells whose property path ends in a checked name are validated, e.g.
        /// "LegInfo.StrikePrice" yields "StrikePrice".
        /// </summary>
        private void AssociatedObject_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            if (_dataSource.Count == 0 || IsModifyOrder)
                return;

            var isStrikeOrExpiry = e.Cell.Property.Split(".").Last() is "ExpiryDate" or "StrikePrice" or "PutOrCall";

            if (isStrikeOrExpiry)
            {
                // RowHandle is used directly as an index into _dataSource; ElementAtOrDefault
                // returns null for handles outside the list, so such rows are skipped.
                var ele = _dataSource.ElementAtOrDefault(e.RowHandle);
                if (ele is not null)
                {
                    // An unavailable strike flags only strike or expiry cells; a PutOrCall cell
                    // falls through to the duplicate check instead.
                    if (!ValidateAvailableExpriyOrStrike(ele) && e.Cell.Property.Split(".").Last() != "PutOrCall")
                    {
                        HasValidationError = true;
                        ErrorMessage = "Selected strike is not available.";
                        e.SetError(ErrorMessage, ErrorType.Critical);
                    }
                    else
                    {
                        // Only rows belonging to a duplicate group get the cell error. If any leg
                        // anywhere has an unavailable strike, the existing ErrorMessage is kept,
                        // so that message takes precedence over the duplicate one.
                        if (ValidateDuplicates() && GetDuplicateLegIndexes().Contains(e.RowHandle))
                        {
                            HasValidationError = true;
                            if (!ValidateAvailableExpriyOrStrike())
                                ErrorMessage = "Duplicate legs are not allowed.";
                            e.SetError(ErrorMessage, ErrorType.Critical);
                        }
                        else
                        {
                            // With no error on this cell, the collection-wide state is recomputed.
                            // The flag is cleared only when no leg anywhere is invalid; otherwise
                            // only the message changes, and the strike message wins because it is
                            // assigned last.
                            var invalidStrike = ValidateAvailableExpriyOrStrike();
                            var hasDuplicate = ValidateDuplicates();
                            if (!invalidStrike && !hasDuplicate)
                            {
                                ErrorMessage = string.Empty;
                                HasValidationError = false;
                            }
                            if (hasDuplicate)
                                ErrorMessage = "Duplicate legs are not allowed.";
                            if (invalidStrike)
                                ErrorMessage = "Selected strike is not available.";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts empty so ValidateCell does nothing until Loaded replaces it with the grid's own
        /// collection.
        /// </summary>
        private ObservableCollection<ComplexOrder> _dataSource = new();
        /// <summary>
        /// The default empty collection lives in the metadata, so every behavior that never sets
        /// this property shares that one instance.
        /// </summary>
        public static readonly DependencyProperty OptionChainDataCollectionProperty =
            DependencyProperty.Register("OptionChainDataCollection", typeof(ObservableCollection<OptionChainData>), typeof(ComplexTicketTableDataValidationBehavior), new FrameworkPropertyMetadata(new ObservableCollection<OptionChainData>(),OnCollectionChanged));
        public static readonly DependencyProperty HasValidationErrorProperty =
    DependencyProperty.Register("HasValidationError", typeof(bool), typeof(ComplexTicketTableDataValidationBehavior), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty ErrorMessageProperty =
    DependencyProperty.Register("ErrorMessage", typeof(string), typeof(ComplexTicketTableDataValidationBehavior), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsModifyOrderProperty =
DependencyProperty.Register("IsModifyOrder", typeof(bool), typeof(ComplexTicketTableDataValidationBehavior), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ShowStrikePxMultipleOfHalfOnlyProperty =
            DependencyProperty.Register("ShowStrikePxMultipleOfHalfOnly", typeof(bool), typeof(ComplexTicketTableDataValidationBehavior),
                new FrameworkPropertyMetadata(false, RefreshData));
        /// <summary>
        /// Captures the source only when ItemsSource is an
        /// ObservableCollection&lt;ComplexOrder&gt;; otherwise _dataSource stays empty and
        /// validation never runs.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.Grid.ItemsSource is ObservableCollection<ComplexOrder> list)
            {
                _dataSource = list;
                // Blocks editing while the chain is still empty, since every strike would
                // otherwise pass the availability check.
                if (OptionChainDataCollection.Count == 0 && _dataSource.Count > 0 && !IsModifyOrder)
                {
                    AssociatedObject.IsEnabled = false;
                    AssociatedObject.Grid.ShowLoadingPanel = true;
                }

            }
        }
        /// <summary>
        /// Legs with the same put/call, strike and expiry count as duplicates whatever their other
        /// fields hold.
        /// </summary>
        private bool ValidateDuplicates()
        {
            return _dataSource
            .GroupBy(x => new { x.LegInfo.PutOrCall, x.LegInfo.StrikePrice, x.LegInfo.ExpiryDate })
            .Any(group => group.Count() > 1);
        }
        /// <summary>
        /// Returns the list positions of every leg in a duplicate group; e.g. legs 0 and 2 sharing
        /// a triple give [0, 2], which ValidateCell matches against RowHandle.
        /// </summary>
        private List<int> GetDuplicateLegIndexes()
        {
            return _dataSource
            .GroupBy(x => new { x.LegInfo.PutOrCall, x.LegInfo.StrikePrice, x.LegInfo.ExpiryDate })
            .Where(group => group.Count() > 1)
            .SelectMany(group => group.Select(item => _dataSource.IndexOf(item)))
            .ToList();
        }

        /// <summary>
        /// Returns true when the chain is empty. Otherwise expiry is compared by date only. With
        /// the half-step flag on, a chain strike of 101.25 is dropped, so a leg at 101.25 is
        /// reported unavailable, while 101.5 passes.
        /// </summary>
        private bool ValidateAvailableExpriyOrStrike(ComplexOrder leg)
        {
            if(OptionChainDataCollection.Count== 0)
                return true;
            return OptionChainDataCollection
                .Where(x => x.Expiry.Date == leg.LegInfo.ExpiryDate.Date).ToList()
                .Where(x => ShowStrikePxMultipleOfHalfOnly ? x.StrikePrice % 0.5m == 0 : true)
                .Select(x => x.StrikePrice)
                .OrderBy(x => x)
                .ToList().Contains(leg.LegInfo.StrikePrice);
        }

        /// <summary>
        /// Opposite sense to the one-argument overload: true when at least one leg's strike is not
        /// available.
        /// </summary>
        private bool ValidateAvailableExpriyOrStrike()
        {
            return _dataSource.Any(x => !ValidateAvailableExpriyOrStrike(x));
        }

        /// <summary>
        /// Fires only when the property is assigned a different collection, not when items are
        /// added to the current one. An empty replacement refreshes the grid but leaves the view
        /// disabled.
        /// </summary>
        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (d as ComplexTicketTableDataValidationBehavior);
            if (obj?.AssociatedObject is not null)
            {
                obj.AssociatedObject.Grid.RefreshData();
                if (obj.OptionChainDataCollection.Count > 0)
                {
                    obj.AssociatedObject.Grid.ShowLoadingPanel = false;
                    obj.AssociatedObject.IsEnabled = true;
                }

            }
        }
    
    }
}
