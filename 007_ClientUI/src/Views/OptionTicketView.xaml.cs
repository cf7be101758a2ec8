/*
 * Code-behind for a XAML view: a CustomViewControl whose constructor only loads the controls
 * declared in its markup.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Client.UC.CustomView;

namespace Client.UI.Views;

/// <summary>
///     Interaction logic for OptionTicketView.xaml
/// </summary>
public partial class OptionTicketView : CustomViewControl
{
    public OptionTicketView()
    {
        InitializeComponent();
    }
}
