using System.CodeDom.Compiler;
using System.Windows.Controls;
using Client.UC.CustomView;

namespace Client.UI.Views;

/// <summary>
///     Interaction logic for PlanDetailsView.xaml
/// </summary>
public partial class PlanDetailsView : CustomViewControl
{
    public PlanDetailsView()
    {
        // Named XAML elements only exist once this call has returned.
        InitializeComponent();
    }
}
