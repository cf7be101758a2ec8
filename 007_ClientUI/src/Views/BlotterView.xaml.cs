/*
 * Code-behind for the blotter view; its constructor just loads the XAML-declared layout.
 */
using Client.UI.Services;
using Client.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for BlotterView.xaml
    /// </summary>
    public partial class BlotterView
    {
        #region Fields
        #endregion

        #region Constructors

        public BlotterView()
        {
            // Builds the controls declared in XAML; it must run before any of them are used.
            InitializeComponent();
        }

        #endregion

        #region Methods
        #endregion
    }
}
