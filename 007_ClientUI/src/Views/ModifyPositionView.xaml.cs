/*
 * Code-behind that adds no logic beyond loading the XAML-defined view.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    public partial class ModifyPositionView
    {
        public ModifyPositionView()
        {
            InitializeComponent();
        }
    }
}
