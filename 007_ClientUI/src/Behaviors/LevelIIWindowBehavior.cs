/*
 * Resizes a themed window hosting the LevelIIView named level2View whenever that view's model
 * raises a bump-button event. On load, the window finds the view by name, takes its DataContext as
 * a LevelIIViewModel and subscribes to both the left and right events, whose handlers behave the
 * same. A width of zero shrinks both MinWidth and Width by the fixed bump width. Any other value
 * only raises MinWidth.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Client.UI.Behaviors
{
    public class LevelIIWindowBehavior : Behavior<ThemedWindow>
    {
        /// <summary>
        /// Must equal the name given to the view in the window's markup, because FindName looks it
        /// up by this string.
        /// </summary>
        private const string _levelIIViewName = "level2View";
        private ViewModels.LevelIIViewModel _levelIIViewModel;
        private Views.LevelIIView _levelIIView;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            _levelIIView = AssociatedObject.FindName(_levelIIViewName) as Views.LevelIIView;
            var viewModel = _levelIIView.DataContext as ViewModels.LevelIIViewModel;
            // If the DataContext is not a LevelIIViewModel, no events are hooked and the window is
            // never resized.
            if (viewModel != null)
            {
                _levelIIViewModel = viewModel;
                _levelIIViewModel.OnRightBumpButtonTriggered += _levelIIViewModel_OnRightBumpButtonTriggered;
                _levelIIViewModel.OnLeftBumpButtonTriggered += _levelIIViewModel_OnLeftBumpButtonTriggered;
            }
        }

        void _levelIIViewModel_OnLeftBumpButtonTriggered(double width)
        {
            // Example: an event with 120 raises MinWidth by 120 and leaves Width alone, so WPF
            // layout enforces the larger minimum; an event with 0 takes the bump width off both.
            if (width == 0)
            {
                AssociatedObject.MinWidth -= Data.Constants.LevelIIWindow.BumpButtonWidth;
                AssociatedObject.Width -= Data.Constants.LevelIIWindow.BumpButtonWidth;
            }
            else
                AssociatedObject.MinWidth += width;
        }

        void _levelIIViewModel_OnRightBumpButtonTriggered(double width)
        {
            if (width == 0)
            {
                AssociatedObject.MinWidth -= Data.Constants.LevelIIWindow.BumpButtonWidth;
                AssociatedObject.Width -= Data.Constants.LevelIIWindow.BumpButtonWidth;
            }
            else
                AssociatedObject.MinWidth += width;
        }

        /// <summary>
        /// Only the Loaded handler is removed here.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }
    }
}
