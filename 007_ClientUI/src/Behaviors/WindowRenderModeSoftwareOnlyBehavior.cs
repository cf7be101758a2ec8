/*
 * Attachable behavior that switches a window to software-only rendering once the window has
 * loaded.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Client.UI.Behaviors
{
    public class WindowRenderModeSoftwareOnlyBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var window = sender as Window;
            // The HwndSource of a window exists only after it has loaded, so the render mode is
            // set here rather than in OnAttached. The setting affects only this window's
            // composition target.
            var source = PresentationSource.FromVisual(window) as HwndSource;
            source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }
    }
}
