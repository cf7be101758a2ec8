/*
 * Code-behind for a view whose constructor just builds its XAML layout.
 */
using Client.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    public partial class MktWatchView 
    {
        public MktWatchView()
        {
            InitializeComponent();
        }
    }
}
