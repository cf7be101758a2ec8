/*
 * Code-behind for a XAML view derived from CustomViewControl; it adds no behavior, so layout and
 * bindings come from the markup.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Client.Communication;
using Client.UC.CustomView;
using Client.Global.Constants;
using Client.LibBO;
using Client.MktLibBO;
using Client.Providers;
using Client.UI.Views;

namespace Client.UI.Views;

/// <summary>
///     Interaction logic for OptionsMarketWatchView.xaml
/// </summary>
public partial class OptionsMarketWatchView : CustomViewControl
{
    public OptionsMarketWatchView()
    {
        // Loads the controls declared in the paired XAML markup into this instance.
        InitializeComponent();
    }
}
