/*
 * Minimal code-behind; the constructor instantiates the controls from the view's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    public partial class OptionQuickEntryView
    {
        public OptionQuickEntryView()
        {
            InitializeComponent();
        }
    }
}
