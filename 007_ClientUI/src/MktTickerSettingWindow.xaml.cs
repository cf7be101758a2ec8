using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// Edits the market ticker settings; a saved new ticker gets its button on the main bar.
    /// </summary>
    public partial class MktTickerSettingWindow
    {
        public MktTickerSettingWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new MktTickerSettingWindowViewModel());
        }
    }
}
