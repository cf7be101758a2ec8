namespace Client.UI
{
    /// <summary>
    /// Quick entry window; its XAML builds QuickEntryWindowViewModel unless WindowManager passes a
    /// data context, and hosts CustomQuickEntryView.
    /// </summary>
    public partial class QuickEntryWindow
    {
        public QuickEntryWindow() => InitializeComponent();
    }
}
