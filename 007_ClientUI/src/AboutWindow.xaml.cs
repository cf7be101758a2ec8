using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// Shows the version, the rights notice and the support address.
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new AboutWindowView());
        }
    }
}
