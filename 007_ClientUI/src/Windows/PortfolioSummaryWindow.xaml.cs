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
        public PortfolioSummaryWindow() => InitializeComponent();
    }
}
