/*
 * Pairs a XAML view with CustomViewControl; the constructor loads the declared markup and adds no
 * logic of its own.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Client.UC.CustomView;


namespace Client.UI.Views;

/// <summary>
///     Interaction logic for PortfolioSummaryView.xaml
/// </summary>
public partial class PortfolioSummaryView : CustomViewControl
{
    public PortfolioSummaryView()
    {
        InitializeComponent();
    }
}
