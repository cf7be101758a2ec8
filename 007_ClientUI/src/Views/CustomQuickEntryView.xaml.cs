using System.Windows;
using System.Windows.Controls;
using Client.UI.Managers;
using Client.UI.ViewModels;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for CustomQuickEntryView.xaml
    /// </summary>
    public partial class CustomQuickEntryView
    {
        #region Constructors

        public CustomQuickEntryView()
        {
            // Add any constructor work after this call, once the XAML controls exist.
            InitializeComponent();
            Loaded += AddOrderHotKeys;
        }

        /// <summary>
        /// Order hot keys pressed in this ticket fill it (ActionManager's "QuickEntryView" key type);
        /// inside a Level II the book's own hot keys serve it, and the book binds the ticket keys
        /// (its L2Settings.TicketSettings, the ones this ticket copies), so the XAML ones are removed.
        /// </summary>
        private void AddOrderHotKeys(object sender, RoutedEventArgs e)
        {
            Loaded -= AddOrderHotKeys;
            if (DataContext is CustomQuickEntryViewModel viewModel && !viewModel.IsLevelIIWindow)
                InputBindings.AddRange(HotkeyManager.Instance.GetOrderHotKeys("QuickEntryView", viewModel));
            else
                InputBindings.Clear();
        }

        #endregion
    }
}
