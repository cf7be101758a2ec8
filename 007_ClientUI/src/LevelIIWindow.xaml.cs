using Client.UI.ViewModels;

namespace Client.UI
{
    /// <summary>
    /// Level II window; its XAML builds LevelIIWindowViewModel unless WindowManager passes a data
    /// context, and hosts LevelIIView as "level2View", the name LevelIIWindowBehavior looks for.
    /// </summary>
    public partial class LevelIIWindow
    {
        public LevelIIWindow()
        {
            InitializeComponent();
            // The application shortcuts are bound to this window once the view model's OnLoad,
            // whose Loaded handler the XAML added first, has built them. HotButtonViewModel, which
            // clears and refills the window's bindings for its hot-button keys, keeps these.
            Loaded += (sender, e) =>
            {
                if (DataContext is LevelIIWindowViewModel viewModel)
                    InputBindings.AddRange(viewModel.MyInputBindings);
            };
        }
    }
}
