/*
 * Code-behind for the confirmation popup; its constructor only loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationPopupView.xaml
    /// </summary>
    public partial class ConfirmationPopupView
    {
        #region Constructors

        public ConfirmationPopupView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
