using Client.UI.ViewModels;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for HistoricalOrdersWindow.xaml
    /// </summary>
    public partial class HistoricalOrdersWindow : ThemedWindow
    {
        public HistoricalOrdersWindow()
        {
            // A data context passed to WindowManager replaces this one when the window is shown.
            DataContext = new BlotterHistoryWindowViewModel();
            InitializeComponent();
        }
    }
}
