using Client.UI.ViewModels;

namespace Client.UI
{
    /// <summary>
    /// Market watch window; its XAML builds MktWatchWindowViewModel unless WindowManager passes a
    /// data context, and hosts MktWatchView.
    /// </summary>
    public partial class MktWatchWindow
    {
        public MktWatchWindow()
        {
            InitializeComponent();
            // The application shortcuts of the window's view model are bound to the window, as the main bar binds its own.
            Loaded += (_, _) => { if (DataContext is MktWatchWindowViewModel viewModel) InputBindings.AddRange(viewModel.MyInputBindings); };
        }
    }
}
