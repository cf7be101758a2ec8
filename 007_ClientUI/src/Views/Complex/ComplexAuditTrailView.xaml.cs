using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Client.Global;
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows.Controls.Primitives;

namespace Client.UI.Views.Complex
{
    /// <summary>
    /// Interaction logic for ComplexAuditTrailView.xaml
    /// </summary>
    public partial class ComplexAuditTrailView : Client.UC.CustomView.CustomViewControl
    {
        public ComplexAuditTrailView()
        {
            // Builds the tree declared in the XAML for this partial class. Named elements stay
            // null until this returns, so later setup must follow it.
            InitializeComponent();
        }

       
    }
}
