/*
 * Sets up keyboard editing for a DevExpress grid around the column at SymbolColumnIndex. On first
 * load it focuses row handle 1 in that column and opens its editor. After that, preview key
 * handlers commit edits on Enter, Tab or Alt and reopen the editor when Alt is released. Unloading
 * removes the key handlers and arms a one-shot Loaded handler that restores them, so the grid can
 * be unloaded and loaded again without doubled subscriptions.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.Behaviors
{
    public class GridControlWithAutoSuggestEditAndNavBehavior : Behavior<GridControl>
    {
        /// <summary>
        /// The index is used directly in Columns[...] on first load and on each Enter or Tab, so it
        /// must point to an existing column.
        /// </summary>
        public static readonly DependencyProperty SymbolColumnIndexProperty = DependencyProperty.Register("SymbolColumnIndex", typeof(int), typeof(GridControlWithAutoSuggestEditAndNavBehavior), new PropertyMetadata(0));

        /// <summary>
        /// Bind với View default value = 0
        /// </summary>
        public int SymbolColumnIndex
        {
            get => (int)GetValue(SymbolColumnIndexProperty);
            set => SetValue(SymbolColumnIndexProperty, value);
        }

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.PreviewKeyDown += AssociatedObjectOnPreviewKeyDown;
            AssociatedObject.PreviewKeyUp += AssociatedObjectOnPreviewKeyUp;
            AssociatedObject.Unloaded += AssociatedObjectOnUnloaded;

            base.OnAttached();
        }

        /// <summary>
        /// Key handlers are removed on unload and re-added if the grid is loaded again.
        /// </summary>
        private void AssociatedObjectOnUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.PreviewKeyDown -= AssociatedObjectOnPreviewKeyDown;
            AssociatedObject.PreviewKeyUp -= AssociatedObjectOnPreviewKeyUp;
            AssociatedObject.Unloaded -= AssociatedObjectOnUnloaded;
            // Removing before adding keeps at most one reload handler even if Unloaded fires more
            // than once before Loaded.
            AssociatedObject.Loaded -= AssociatedObjectOnReloaded;
            AssociatedObject.Loaded += AssociatedObjectOnReloaded;
        }

        private void AssociatedObjectOnReloaded(object sender, RoutedEventArgs e)
        {
            // This is one-shot: it unsubscribes itself, then re-attaches the three handlers that
            // the unload handler removed.
            AssociatedObject.Loaded -= AssociatedObjectOnReloaded;
            AssociatedObject.PreviewKeyDown += AssociatedObjectOnPreviewKeyDown;
            AssociatedObject.PreviewKeyUp += AssociatedObjectOnPreviewKeyUp;
            AssociatedObject.Unloaded += AssociatedObjectOnUnloaded;
        }

        private void AssociatedObjectOnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // When Alt is involved, WPF reports Key.System and puts the real key in SystemKey, so
            // this picks the actual key.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                // Releasing Alt reopens the editor that was committed by the key-down handler
                // while Alt was held.
                AssociatedObject.View.ShowEditor();
            }
        }

        private void AssociatedObjectOnPreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                // Only the symbol column gets this treatment. e.Handled is never set, so the key
                // still reaches the grid after the commit.
                if (AssociatedObject.CurrentColumn == AssociatedObject.Columns[SymbolColumnIndex])
                {
                    AssociatedObject.View.CommitEditing();
                    if (e.Key == Key.Enter)
                    {
                        AssociatedObject.View.MoveNextRow();
                    }
                }
            }

            // Keyboard.IsKeyDown reads the live keyboard state, so any key pressed while either
            // Alt is held commits the current edit, including the Alt press itself.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                AssociatedObject.View.CommitEditing();
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs only on the first load. Later loads go through the reload handler, which
            // does not reset focus or open the editor.
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.View.FocusedRowHandle = 1;
            AssociatedObject.CurrentColumn = AssociatedObject.Columns[SymbolColumnIndex];
            AssociatedObject.View.ShowEditor();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // The reload handler is removed in case the behavior is detached while the grid is
            // unloaded.
            AssociatedObject.Loaded -= AssociatedObjectOnReloaded;
            AssociatedObject.PreviewKeyDown -= AssociatedObjectOnPreviewKeyDown;
            AssociatedObject.PreviewKeyUp -= AssociatedObjectOnPreviewKeyUp;
            AssociatedObject.Unloaded -= AssociatedObjectOnUnloaded;
        }
    }
}
