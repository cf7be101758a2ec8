/*
 * Splits a two-row level-one quote layout across two DevExpress grids. One is the grid of the
 * attached table view, the other is bound through AssociatedGrid, and IsTopGrid says which of the
 * two rows the attached view shows. On load, every column of both grids gets width limits, and it
 * appears in the column chooser only if it starts visible. Right-clicking any column header except
 * Symbol adds two menu items: one hides that column here and shows the same field in the other
 * grid, and the other restores fixed default field sets and order for both rows. The handlers are
 * hooked in OnAttached and removed in OnDetaching.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Client.UI.Behaviors
{
    public class Level2L1ColumnsArrangementBehavior : Behavior<TableView>
    {
        #region Variables

        /// <summary>
        /// Field names the top row shows after a reset; a name's position in this list becomes its
        /// VisibleIndex, so Symbol goes to 0 and Bid to 1.
        /// </summary>
        List<string> firstRowColumns = new List<string> { "Symbol", "Bid", "BidQuantity", "Ask", "AskQuantity", "DisplayLast" };
        /// <summary>
        /// Field names the bottom row shows after a reset, ordered the same way; Changes gets
        /// VisibleIndex 0.
        /// </summary>
        List<string> secondRowColumns = new List<string> { "Changes", "LimitHighPrice", "LimitLowPrice", "DisplayHigh", "DisplayLow", "DisplayCumulativeVolume", "Vwap" };
        /// <summary>
        /// Bindable so the partner grid can be set in markup; it defaults to null, and every
        /// handler treats null as having no partner grid.
        /// </summary>
        public static readonly DependencyProperty AssociatedGridProperty = DependencyProperty.Register("AssociatedGrid",
                                                              typeof(GridControl),
                                                              typeof(Level2L1ColumnsArrangementBehavior),
                                                              new PropertyMetadata(null));
        #endregion

        #region Properties
        public GridControl AssociatedGrid
        {
            get { return (GridControl)this.GetValue(AssociatedGridProperty); }
            set { this.SetValue(AssociatedGridProperty, value); }
        }
        /// <summary>
        /// Plain property, not bindable. True means the attached view is the top row, which picks
        /// the menu text, the icon and which default set each grid gets on reset.
        /// </summary>
        public bool IsTopGrid { get; set; }
        #endregion

        #region Method
        protected override void OnAttached()
        {
            base.OnAttached();
            // Lets the user drag columns to new positions inside the attached grid.
            AssociatedObject.AllowColumnMoving = true;
            AssociatedObject.Grid.Loaded += grid_Loaded;
            AssociatedObject.ShowGridMenu += associatedObject_ShowGridMenu;
        }

        private void grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Columns hidden at load are left out of the chooser, so the user cannot turn them on
            // from there. The attached grid gets a minimum width of 90 and the partner grid 70.
            AssociatedObject.Grid.Columns.ForEach(column =>
            {
                column.ShowInColumnChooser = column.Visible;
                column.MinWidth = 90;
                column.MaxWidth = 120;
            });
            // The partner grid is optional; without it only the attached grid is set up.
            if (this.AssociatedGrid is null)
                return;
            this.AssociatedGrid.Columns.ForEach(column =>
            {
                column.ShowInColumnChooser = column.Visible;
                column.MinWidth = 70;
                column.MaxWidth = 120;
            });
        }

        private void associatedObject_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // Only column header menus are changed; other menu types keep their default items.
            if (e.MenuType == GridMenuType.Column)
            {
                // Symbol gets no items, so it can never be moved to the other grid or trigger a
                // reset from its own header.
                if (e.MenuInfo.Column.FieldName != "Symbol")
                {
                    string menuString = this.IsTopGrid ? "Move Down" : "Move Up";
                    string glyphString = this.IsTopGrid ? "HBDownArrow.png" : "HBUpArrow.png";
                    // Tag carries the clicked column's field name to item1_ItemClick; the icon
                    // comes from a pack URI inside the Client.UI assembly.
                    BarCheckItem item1 = new BarCheckItem() { Content = menuString,
                                                              Tag = e.MenuInfo.Column.FieldName,
                                                              Glyph = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/" + glyphString))
                                                            };
                    item1.ItemClick += item1_ItemClick;
                    // Link indexes 0, 1 and 2 place the move item, the reset item and a separator
                    // at the top of the menu, ahead of the built-in entries.
                    BarItemLinkActionBase.SetItemLinkIndex(item1, 0);
                    e.Customizations.Add(item1);

                    BarCheckItem item2 = new BarCheckItem() { Content = "Reset to Default",
                                                              Glyph = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/reload.png"))
                                                            };
                    item2.ItemClick += item1_ResetToDefault;
                    BarItemLinkActionBase.SetItemLinkIndex(item2, 1);
                    e.Customizations.Add(item2);

                    BarItemLinkSeparator separatorLine = new BarItemLinkSeparator();
                    BarItemLinkActionBase.SetItemLinkIndex(separatorLine, 2);
                    e.Customizations.Add(separatorLine);
                }
            }
        }

        /// <summary>
        /// Shows only the default field set in each grid and reorders it. Fields outside the set
        /// are hidden, and their ShowInColumnChooser is set to false through
        /// UpdateColumnVisibility.
        /// </summary>
        private void item1_ResetToDefault(object sender, ItemClickEventArgs e)
        {
            // Maps the grids to rows. With IsTopGrid false, the partner grid is the top row and
            // gets firstRowColumns, and the attached grid gets secondRowColumns.
            var firstGrid = this.IsTopGrid ? AssociatedObject.Grid : this.AssociatedGrid;
            var secondGrid = this.IsTopGrid ? this.AssociatedGrid : AssociatedObject.Grid;

            // The null check lets a reset still rearrange the attached grid when there is no
            // partner grid.
            firstGrid?.Columns.ForEach(column =>
            {
                if (firstRowColumns.Contains(column.FieldName))
                {
                    this.UpdateColumnVisibility(firstGrid, column.FieldName, true);
                }
                else
                {
                    this.UpdateColumnVisibility(firstGrid, column.FieldName, false);
                }
            });
            // Names the grid does not contain are skipped, so a missing column leaves a gap in the
            // index sequence rather than failing.
            for (int i = 0; i < firstRowColumns.Count - 1; i++)
            {
                if (firstGrid != null && firstGrid.Columns[firstRowColumns[i]] != null)
                {
                    firstGrid.Columns[firstRowColumns[i]].VisibleIndex = i;
                }
            }

            if (secondGrid != null)
            {
                secondGrid.Columns.ForEach(column =>
                {
                    if (secondRowColumns.Contains(column.FieldName))
                    {
                        this.UpdateColumnVisibility(secondGrid, column.FieldName, true);
                    }
                    else
                    {
                        this.UpdateColumnVisibility(secondGrid, column.FieldName, false);
                    }
                });
            }
            // Same positioning for the bottom row, guarded per name in the same way.
            for (int i = 0; i < secondRowColumns.Count - 1; i++)
            {
                if (secondGrid != null && secondGrid.Columns[secondRowColumns[i]] != null)
                {
                    secondGrid.Columns[secondRowColumns[i]].VisibleIndex = i;
                }
            }
        }

        /// <summary>
        /// Hides the column here. The same field is shown in the partner grid only if that grid has
        /// it; otherwise the column just disappears from this grid, and only Reset to Default
        /// brings it back.
        /// </summary>
        private void item1_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.UpdateColumnVisibility(AssociatedObject.Grid, e.Item.Tag.ToString(), false);

            if (AssociatedGrid != null && AssociatedGrid.Columns[e.Item.Tag.ToString()] != null)
            {
                this.UpdateColumnVisibility(AssociatedGrid, e.Item.Tag.ToString(), true);
            }
        }

        /// <summary>
        /// Does nothing for blank names or fields the grid lacks. Symbol is always kept out of the
        /// chooser. Widths are reset to 70–120 in every case, so a column in the attached grid
        /// loses the 90 minimum it got at load.
        /// </summary>
        private void UpdateColumnVisibility(GridControl grid, string fieldName, bool isVisible)
        {
            if (!string.IsNullOrWhiteSpace(fieldName) && grid.Columns[fieldName] != null)
            {
                grid.Columns[fieldName].Visible = isVisible;
                grid.Columns[fieldName].ShowInColumnChooser = fieldName == "Symbol" ? false : isVisible;
                grid.Columns[fieldName].MinWidth = 70;
                grid.Columns[fieldName].MaxWidth = 120;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Grid.Loaded -= grid_Loaded;
            AssociatedObject.ShowGridMenu -= associatedObject_ShowGridMenu;
        }
        #endregion
    }
}
