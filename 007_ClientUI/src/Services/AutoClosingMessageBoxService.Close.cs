namespace Client.UI.Services
{
    public sealed partial class AutoClosingMessageBoxService
    {
        /// <summary>
        /// Closes the box, found by its caption, with WM_CLOSE; it then returns without a button.
        /// </summary>
        void CloseMessageBox()
        {
            var window = FindWindowByCaption(IntPtr.Zero, _caption);
            if (window != IntPtr.Zero)
                SendMessage(window, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
