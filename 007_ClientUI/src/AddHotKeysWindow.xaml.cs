using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Client.UI
{
    /// <summary>
    /// Adds or edits a global hot key; a valid save closes the window through the WindowManager.
    /// </summary>
    public partial class AddHotKeysWindow
    {
        public AddHotKeysWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new AddHotKeysWindowViewModel());
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ((AddHotKeysViewModel)((FrameworkElement)sender).DataContext).CancelEditHotKey();
            Close();
        }
    }
}
