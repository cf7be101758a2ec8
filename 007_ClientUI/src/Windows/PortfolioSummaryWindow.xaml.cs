using Client.UI.ViewModels;
using System.Windows;

namespace Client.UI.Windows
{
    /// <summary>
    ///     Interaction logic for PortfolioSummaryWindow.xaml
    /// </summary>
    public partial class PortfolioSummaryWindow
    {
        /// <summary>
        /// Builds the visual tree from the XAML; named elements exist only after this.
        /// </summary>
        public PortfolioSummaryWindow()
        {
            InitializeComponent();
            // The application shortcuts of the window's view model are bound to the window, as the main bar binds its own.
            Loaded += (_, _) => { if (DataContext is PortfolioSummaryWindowViewModel viewModel) InputBindings.AddRange(viewModel.MyInputBindings); };
        }
    }
}
