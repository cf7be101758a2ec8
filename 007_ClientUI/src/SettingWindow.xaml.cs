/*
 * Passes each button click to the view model, to commit or discard the edited settings, and then
 * closes the window; if that call throws, the window stays open.
 */
using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// The settings dialog: the tabs edit the shared settings, which Save commits.
    /// </summary>
    public partial class SettingWindow
    {
        public SettingWindow()
        {
            InitializeComponent();
            // Both click handlers cast this data context to SettingWindowViewModel, so it must
            // stay that type.
            DataContext = ViewModelSource.Create(() => new SettingWindowViewModel());
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            ((SettingWindowViewModel)DataContext).SaveSettings();
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ((SettingWindowViewModel)DataContext).CancelSettings();
            Close();
        }
    }
}
