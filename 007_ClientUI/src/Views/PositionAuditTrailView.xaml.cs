/*
 * Code-behind for a XAML view; the CustomViewControl subclass's constructor only builds the
 * controls its markup declares.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Client.UC.CustomView;

namespace Client.UI.Views;

/// <summary>
///     Interaction logic for PositionAuditTrailView.xaml
/// </summary>
public partial class PositionAuditTrailView : CustomViewControl
{
    public PositionAuditTrailView()
    {
        InitializeComponent();
    }
}
