/*
 * Code-behind holding only a constructor, which builds the controls declared in XAML.
 */
using Client.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    public partial class OptionPositionView
    {
        public OptionPositionView()
        {
            InitializeComponent();
        }
    }
}
