namespace Client.UI
{
    /// <summary>
    /// Time and sales window; its XAML builds TnSWindowViewModel unless WindowManager passes a data
    /// context, and shows the trades of a TnSViewModel under it.
    /// </summary>
    public partial class TnSWindow
    {
        public TnSWindow() => InitializeComponent();
    }
}
