/*
 * Code-behind for the audit trail view; beyond the base control, it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Client.Global;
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
            // Runs first so that elements defined in the XAML exist.
            InitializeComponent();
        }

       
    }
}
