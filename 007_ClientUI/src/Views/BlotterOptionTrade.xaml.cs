using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for BlotterOptionTrade.xaml
    /// </summary>
    public partial class BlotterOptionTrade
    {
        /// <summary>
        /// Base type and layout come from the XAML-generated partial class.
        /// </summary>
        public BlotterOptionTrade()
        {
            InitializeComponent();
        }
    }
}
