/*
 * Code-behind for the OptionsMktWatch settings tab; its only behavior is loading the tab's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Client.UI.ViewModels;

namespace Client.UI.Views.Settings
{
    /// <summary>
    /// Interaction logic for OptionsMktWatchSettingsTabView.xaml
    /// </summary>
    public partial class OptionsMktWatchSettingsTabView : Client.UC.CustomView.CustomViewControl
    {
        public OptionsMktWatchSettingsTabView()
        {
            // Creates the tab's element tree from the markup.
            InitializeComponent();
        }
    }
}
