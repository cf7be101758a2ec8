using Client.UI.ViewModels;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// The logon dialog. It closes with DialogResult true once LoginViewModel reports a successful
    /// logon.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = LoginViewModel.Create();
        }

        /// <summary>
        /// Runs the logon; AllowClose false means the user chose to retry, so the dialog stays
        /// open. Otherwise it closes, with true only for an OK result.
        /// </summary>
        private void Logon_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (LoginViewModel)DataContext;
            viewModel.OnLogon();
            if (viewModel.AllowClose)
                DialogResult = viewModel.DialogResult == MessageBoxResult.OK;
        }
    }
}
