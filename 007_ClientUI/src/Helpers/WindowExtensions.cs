/*
 * Reads the cursor position through a user32 call and places the window's top-left corner there,
 * clamped to the work area, before showing it modal or modeless.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace Client.UI.Helpers
{
    /// <summary>
    /// Opens a window at the mouse pointer, kept inside the work area.
    /// </summary>
    public static class WindowExtensions
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X; public int Y; }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        public static void ShowNearToMouse(Window window, bool isDialog)
        {
            // If the position cannot be read, the window still opens, at its own startup location.
            if (GetCursorPos(out var point))
            {
                var area = SystemParameters.WorkArea;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                // For example, with a work area spanning 0 to 1920, a width of 420 and the cursor
                // at x 1800, Left becomes 1500. An unset (NaN) width counts as 0.
                window.Left = Math.Max(area.Left, Math.Min(point.X, area.Right - (double.IsNaN(window.Width) ? 0 : window.Width)));
                window.Top = Math.Max(area.Top, Math.Min(point.Y, area.Bottom - (double.IsNaN(window.Height) ? 0 : window.Height)));
            }
            // ShowDialog does not return until the window closes.
            if (isDialog)
                window.ShowDialog();
            else
                window.Show();
        }
    }
}
