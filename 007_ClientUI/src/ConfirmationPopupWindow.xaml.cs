using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// Asks the user to confirm an action for the listed accounts; the answer goes out through
    /// the view model's DialogFinished.
    /// </summary>
    public partial class ConfirmationPopupWindow
    {
        public ConfirmationPopupWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new ConfirmationPopupWindowViewModel());
        }
    }
}
