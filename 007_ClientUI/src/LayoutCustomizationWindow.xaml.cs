using Client.UI.ViewModels;
using DevExpress.Mvvm.POCO;

namespace Client.UI
{
    /// <summary>
    /// Adds custom FIX fields to a ticket layout and lists the layout's controls, talking to the
    /// layout through messages keyed by the view model's UniqueKey.
    /// </summary>
    public partial class LayoutCustomizationWindow
    {
        public LayoutCustomizationWindow()
        {
            InitializeComponent();
            DataContext = ViewModelSource.Create(() => new LayoutCustomizationWindowViewModel());
        }
    }
}
