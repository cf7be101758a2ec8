using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for BlotterWindow.xaml
    /// </summary>
    public partial class BlotterWindow : ThemedWindow
    {
        public BlotterWindow()
        {
            // Set before the markup loads, so the tabs find their parent at once; a data context
            // passed to WindowManager replaces it when the window is shown.
            DataContext = ViewModelSource.Create(() => new BlotterWindowViewModel());
            InitializeComponent();
        }
    }
}
