/*
 * Fits a window to the screen it opens on. If the window is wider or taller than that screen's
 * working area, it is shrunk, and a negative top or left edge is moved back to 10. WinForms
 * reports the working area in device pixels, and the TransformFromDevice scale converts it to WPF
 * units first.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Xaml.Behaviors;

namespace Client.UI.Behaviors
{
    public class LowResolutionSupportedWindowBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += associatedObject_Loaded;
        }

        private void associatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            Screen screen=System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            var fromDevice = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice;
            // Example: a 1920-pixel working area at 150% scaling gives M11 ≈ 0.667, or 1280 units,
            // so a 1400-wide window becomes 1230 wide.
            double workingWidth = screen.WorkingArea.Width * fromDevice.M11;
            double workingHeight = screen.WorkingArea.Height * fromDevice.M22;
            if (workingWidth < window.Width)
            {
                window.Width = workingWidth-50;
            }
            if (workingHeight < window.Height)
            {
                window.Height = workingHeight - 25;
            }
            // Only negative positions are corrected; a window hanging off the right or bottom edge
            // keeps its position.
            if (window.Top<0)
            {
                window.Top = 10;
            }
            if (window.Left < 0)
            {
                window.Left = 10;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= associatedObject_Loaded;
        }
    }
}
