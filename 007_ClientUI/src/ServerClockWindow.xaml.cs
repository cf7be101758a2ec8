using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// Shows the server time kept by ServerClockViewModel.
    /// </summary>
    public partial class ServerClockWindow
    {
        public ServerClockWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new ServerClockWindowView());
        }
    }
}
