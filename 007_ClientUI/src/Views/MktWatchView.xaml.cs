using Client.Global.CommonEnumeration;
using Client.Global.Utils;
using Client.Global.WPGlobalCache;
using Client.Providers.MarketWatch;
using Client.UI.Utils;
using Client.UI.ViewModels;
using Client.UI.Views.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Views
{
    public partial class MktWatchView 
    {
        public MktWatchView()
        {
            // Loads the XAML markup; named controls stay null until this call returns.
            InitializeComponent();
        }
    }
}
