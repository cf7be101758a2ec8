/*
 * Code-behind for the buying power view; constructing it loads the layout declared in XAML and
 * does nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    /// <summary>
    /// Interaction logic for BuyingPower.xaml
    /// </summary>
    public partial class BuyingPower
    {
        #region Fields
        #endregion

        #region Constructors

        public BuyingPower()
        {
            InitializeComponent();
        }

        #endregion
    }
}
