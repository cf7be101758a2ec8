namespace Client.UI
{
    /// <summary>
    /// Top performing stocks window; its XAML builds RankingWindowViewModel unless WindowManager
    /// passes a data context, takes its category and market, and shows the rows of a RankingViewModel.
    /// </summary>
    public partial class RankingWindow
    {
        public RankingWindow() => InitializeComponent();
    }
}
