namespace Client.UI
{
    /// <summary>
    /// Market watch window; its XAML builds MktWatchWindowViewModel unless WindowManager passes a
    /// data context, and hosts MktWatchView.
    /// </summary>
    public partial class MktWatchWindow
    {
        public MktWatchWindow() => InitializeComponent();
    }
}
