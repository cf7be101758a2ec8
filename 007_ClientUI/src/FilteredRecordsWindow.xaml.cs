using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// The firms and their accounts, from which filtered order and position windows open.
    /// </summary>
    public partial class FilteredRecordsWindow
    {
        public FilteredRecordsWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new FilteredRecordsWindowViewModel());
        }
    }
}
