using Client.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for OptionExecBlotterView.xaml
    /// </summary>
    public partial class OptionExecBlotterView
    {
        public OptionExecBlotterView()
        {
            // Loads the XAML; any code that reads named elements must run after this call.
            InitializeComponent();
        }
    }
}
