/*
 * Arranges the columns of a DevExpress table view that shows L1Model fields, and lets the user
 * restore a default layout. Once attached, it enables column moving and listens for the grid's
 * Loaded event and the column context menu. On load it bounds each column's width, trims the
 * priority list to columns the grid actually has, and records each column's measured width. The
 * context menu gains a reset item whose handler shows listed columns, hides the rest, reapplies
 * the recorded widths and reorders columns by list position.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Client.UI.Behaviors
{
    /// <summary>
    /// Shares two pieces of state between the handlers. allColumns starts with 1.23 for each listed
    /// field, and these are replaced by measured widths on load. firstRowColumns is the ordered
    /// list of columns shown after a reset.
    /// </summary>
    public class L1FieldsArrangementBehavior : Behavior<TableView>
    {
        // Define default widths for all columns
        private Dictionary<string, double> allColumns = new Dictionary<string, double>
        {
            { nameof(Common.Data.RealTime.L1Model.Symbol), 1.23 },
            { nameof(Common.Data.RealTime.L1Model.TradingStatus), 1.23 },
            { nameof(Common.Data.RealTime.L1Model.DisplayLast), 1.23 },
            { nameof(Common.Data.RealTime.L1Model.Changes), 1.23 },    
            { nameof(Common.Data.RealTime.L1Model.BidQuantity), 1.23 },    
            { nameof(Common.Data.RealTime.L1Model.Bid), 1.23 },    
            { nameof(Common.Data.RealTime.L1Model.Ask), 1.23 }, 
            { nameof(Common.Data.RealTime.L1Model.AskQuantity), 1.23 }, 
            { nameof(Common.Data.RealTime.L1Model.DisplayHigh), 1.23 }, 
            { nameof(Common.Data.RealTime.L1Model.DisplayLow), 1.23 }, 
            { nameof(Common.Data.RealTime.L1Model.Close), 1.23 },    
            { nameof(Common.Data.RealTime.L1Model.Volume), 1.23 },    
            { nameof(Common.Data.RealTime.L1Model.DisplayCumulativeVolume), 1.23 }
        };

        // Define priority order for columns on first row
        private List<string> firstRowColumns = new List<string>
        {
            nameof(Common.Data.RealTime.L1Model.Symbol),
            nameof(Common.Data.RealTime.L1Model.TradingStatus),
            nameof(Common.Data.RealTime.L1Model.DisplayLast),
            nameof(Common.Data.RealTime.L1Model.Changes),
            nameof(Common.Data.RealTime.L1Model.BidQuantity),
            nameof(Common.Data.RealTime.L1Model.Bid),
            nameof(Common.Data.RealTime.L1Model.Ask),
            nameof(Common.Data.RealTime.L1Model.AskQuantity),
            nameof(Common.Data.RealTime.L1Model.DisplayHigh),
            nameof(Common.Data.RealTime.L1Model.DisplayLow),
            nameof(Common.Data.RealTime.L1Model.Close),
            nameof(Common.Data.RealTime.L1Model.Volume),
            nameof(Common.Data.RealTime.L1Model.DisplayCumulativeVolume)
        };

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.AllowColumnMoving = true;
            // Widths are captured on Loaded, after layout, so ActualWidth holds the rendered width
            // rather than zero.
            AssociatedObject.Grid.Loaded += grid_Loaded;
            AssociatedObject.ShowGridMenu += associatedObject_ShowGridMenu;
        }

        private void grid_Loaded(object sender, RoutedEventArgs e)
        {
           // The widths recorded at the end of this handler are what the reset handler later
           // restores, so a reset relies on this having run.
           AssociatedObject.Grid.Columns.ForEach(column =>
           {
                // TradingStatus may shrink to 20 pixels, while every other column stops at 60.
                column.MinWidth = column.FieldName == nameof(Common.Data.RealTime.L1Model.TradingStatus) ? 20 : 60;// assign min width for every column
                // The cap is the larger of the current width and 130. A 150-wide column keeps 150,
                // while a 90-wide one may grow to 130.
                column.MaxWidth = column.ActualWidth > 130d ? column.ActualWidth : 130d;// assign max width for every column
           });

            // Auto-remove unused columns from reset list
            firstRowColumns.RemoveMany(firstRowColumns.Except(AssociatedObject.Grid.Columns.Select(g => g.FieldName)));

            // Record all columns and corresponding column width
            AssociatedObject.Grid.Columns.ForEach(column => allColumns[column.FieldName] = column.ActualWidth);
        }

        /// <summary>
        /// Only the column header menu is customised, and other menu types are left unchanged.
        /// </summary>
        private void associatedObject_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // Add custom options into right-click context menu
            if (e.MenuType is GridMenuType.Column)
            {
                // Add 'Reset to Default' Button
                BarCheckItem item1 = new BarCheckItem()
                {
                    Content = "Reset to Default",
                    Glyph = new BitmapImage(new Uri(@"pack://application:,,,/Client.UI;component/Images/reload.png")),
                };
                item1.ItemClick += item1_ResetToDefault;
                // Link indexes 0 and 1 put the reset item at the top of the menu with the
                // separator directly beneath it, ahead of the built-in entries.
                BarItemLinkActionBase.SetItemLinkIndex(item1, 0);
                e.Customizations.Add(item1);
                // Add separator after 'Reset to Default' and before 'Best Fit'
                BarItemLinkSeparator separator1 = new BarItemLinkSeparator();
                BarItemLinkActionBase.SetItemLinkIndex(separator1, 1);
                e.Customizations.Add(separator1);
            }
        }

        /// <summary>
        /// Works in two passes. First, membership in firstRowColumns decides each column's
        /// visibility and restores its recorded width. Then position in that list sets the display
        /// order.
        /// </summary>
        private void item1_ResetToDefault(object sender, ItemClickEventArgs e)
        {
            // Reset to default column sequence and corresponding show
            AssociatedObject.Grid.Columns.ForEach(column =>
            {              
                if (firstRowColumns.Contains(column.FieldName))
                {
                    UpdateColumnVisibility(AssociatedObject.Grid, column.FieldName, true);
                }
                else
                {
                    UpdateColumnVisibility(AssociatedObject.Grid, column.FieldName, false);
                }
            });

            // Reset to default columns arrangement based on predefined priority list
            for (int i = 0; i < firstRowColumns.Count - 1; i++)
            {
                // Guards against a field name that has no matching column.
                if (AssociatedObject.Grid.Columns[firstRowColumns[i]] != null)
                {
                    // Position in the list becomes the visible index. For example, Symbol at 0 is
                    // placed first and DisplayLast at 2 is placed third.
                    AssociatedObject.Grid.Columns[firstRowColumns[i]].VisibleIndex = i;
                }
            }
        }

        /// <summary>
        /// Does nothing for a blank field name or one with no column. Symbol and TradingStatus
        /// never appear in the column chooser, and other columns appear there only while visible.
        /// </summary>
        private void UpdateColumnVisibility(GridControl grid, string fieldName, bool isVisible)
        {
            if (!string.IsNullOrWhiteSpace(fieldName) && grid.Columns[fieldName] != null)
            {
                // Update column visibility
                grid.Columns[fieldName].Visible = isVisible;
                // Disable "Symbol" and "TradingStatus" columns to be displayed in Column Selection Menu
                grid.Columns[fieldName].ShowInColumnChooser = fieldName == nameof(Common.Data.RealTime.L1Model.Symbol) || fieldName == nameof(Common.Data.RealTime.L1Model.TradingStatus) ? false : isVisible;

                // Update column width and related settings to follow Resetting Step
                grid.Columns[fieldName].MinWidth = fieldName == nameof(Common.Data.RealTime.L1Model.TradingStatus) ? 20 : 60;
                // The cap is the larger of the recorded width and 120. A recorded 95 gives
                // MaxWidth 120 and Width 95, and a recorded 150 gives 150 for both. The lookup
                // needs an entry for fieldName, which grid_Loaded adds for each grid column.
                grid.Columns[fieldName].MaxWidth = allColumns[fieldName] > 120d ? allColumns[fieldName] : 120d;
                grid.Columns[fieldName].Width = allColumns[fieldName];
            }
        }

        protected override void OnDetaching()
        {
            // Unsubscribes from the two events hooked in OnAttached, so the behavior stops
            // reacting to the grid after detaching.
            base.OnDetaching();
            AssociatedObject.Grid.Loaded -= grid_Loaded;
            AssociatedObject.ShowGridMenu -= associatedObject_ShowGridMenu;
        }
    }
}
