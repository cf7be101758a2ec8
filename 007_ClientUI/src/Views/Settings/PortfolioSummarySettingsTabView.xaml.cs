/*
 * Code-behind for the portfolio summary settings tab; it holds no logic beyond loading the tab's
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Client.UI.ViewModels;

namespace Client.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for PortfolioSummarySettingsTabView.xaml
    /// </summary>
    public partial class PortfolioSummarySettingsTabView : Client.UC.CustomView.CustomViewControl
    {
        public PortfolioSummarySettingsTabView()
        {
            // Builds the element tree defined in the markup.
            InitializeComponent();
        }
    }
}
