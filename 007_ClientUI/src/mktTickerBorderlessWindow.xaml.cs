using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// A market ticker: the symbols of one ticker setting with their quotes.
    /// </summary>
    public partial class mktTickerBorderlessWindow
    {
        public mktTickerBorderlessWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new mktTickerBorderlessWindowViewModel());
        }
    }
}
