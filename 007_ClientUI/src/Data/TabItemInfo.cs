using System.Windows.Input;
using Client.UI.Services;
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    /// <summary>
    /// One tab of the option chain: its header, its rows and the grid's current cell and row,
    /// which the chain view model follows through PropertyChanged.
    /// </summary>
    public class TabItemInfo : BindableBase
    {
        public TabItemInfo(string header, bool isVisible)
        {
            Header = header;
            IsVisible = isVisible;
        }

        public string Header { get; }
        public bool IsVisible { get; }
        public object DataSource { get => GetValue<object>(); set => SetValue(value); }
        public object SelectedItem { get => GetValue<object>(); set => SetValue(value); }
        public object SelectedCellValue { get => GetValue<object>(); set => SetValue(value); }
        public ICommand CanSelectCellCommand { get; set; }
        public ICommand PreviewKeyDownCommand { get; set; }
        public ICommand ViewLoadedCommand { get; set; }
        public ITableViewService TableViewServices { get => GetValue<ITableViewService>(); set => SetValue(value); }
    }
}
