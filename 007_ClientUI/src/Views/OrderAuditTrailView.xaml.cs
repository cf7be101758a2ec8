/*
 * Code-behind for a XAML view; this CustomViewControl subclass only loads its markup, which
 * defines all content.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Client.UC.CustomView;

namespace Client.UI.Views;

/// <summary>
///     Interaction logic for OrderAuditTrailView.xaml
/// </summary>
public partial class OrderAuditTrailView : CustomViewControl
{
    public OrderAuditTrailView()
    {
        InitializeComponent();
    }
}
