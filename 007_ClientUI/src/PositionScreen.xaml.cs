using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for PositionScreen.xaml
    /// </summary>
    public partial class PositionScreen : ThemedWindow
    {
        public PositionScreen()
        {
            // Set before the markup loads, so the grid finds its parent at once; a data context
            // passed to WindowManager replaces it when the window is shown.
            DataContext = ViewModelSource.Create(() => new PositionScreenViewModel());
            InitializeComponent();
            // The application shortcuts of the window's view model are bound to the window, as the main bar binds its own.
            Loaded += (_, _) => { if (DataContext is PositionScreenViewModel viewModel) InputBindings.AddRange(viewModel.MyInputBindings); };
        }
    }
}
