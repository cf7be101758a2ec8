/*
 * Code-behind for the audit trail item view, whose content comes only from its paired XAML markup.
 */
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;

namespace Client.UI.Views.Complex
{
    /// <summary>
    /// Interaction logic for ComplexAuditTrailItemView.xaml
    /// </summary>
    public partial class ComplexAuditTrailItemView : Client.UC.CustomView.CustomViewControl
    {
        public ComplexAuditTrailItemView()
        {
            // Loads the paired XAML; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
