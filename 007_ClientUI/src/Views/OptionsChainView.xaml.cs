/*
 * Code-behind for a XAML view; construction does nothing except run the generated
 * InitializeComponent.
 */
using Client.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;


namespace Client.UI.Views
{
    public partial class OptionsChainView
    {
        public OptionsChainView()
        {
            InitializeComponent();
        }
    }
}
