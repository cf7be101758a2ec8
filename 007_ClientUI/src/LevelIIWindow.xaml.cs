namespace Client.UI
{
    /// <summary>
    /// Level II window; its XAML builds LevelIIWindowViewModel unless WindowManager passes a data
    /// context, and hosts LevelIIView as "level2View", the name LevelIIWindowBehavior looks for.
    /// </summary>
    public partial class LevelIIWindow
    {
        public LevelIIWindow() => InitializeComponent();
    }
}
