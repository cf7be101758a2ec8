namespace Client.UI
{
    /// <summary>
    /// Top performing stocks window; its XAML builds RankingWindowViewModel unless WindowManager
    /// passes a data context, takes its category and market, and shows the rows of a RankingViewModel.
    /// </summary>
    public partial class RankingWindow
    {
        public RankingWindow() => InitializeComponent();

        /// <summary>
        /// The application shortcuts of both view models are bound where their window and grid are,
        /// as the main bar binds its own.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is ViewModels.RankingWindowViewModel viewModel)
                InputBindings.AddRange(viewModel.MyInputBindings);
            if (rankingGrid.DataContext is ViewModels.RankingViewModel rankingViewModel)
                rankingGrid.InputBindings.AddRange(rankingViewModel.MyInputBindings);
        }
    }
}
