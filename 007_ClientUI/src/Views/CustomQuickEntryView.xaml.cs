using System.Windows.Controls;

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
        }

        #endregion
    }
}
