/*
 * Code-behind for the order quick entry view, whose content is defined wholly in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;


namespace Client.UI.Views.Complex
{
    /// <summary>
    /// Interaction logic for ComplexOrderQuickEntryView.xaml
    /// </summary>
    public partial class ComplexOrderQuickEntryView : Client.UC.CustomView.CustomViewControl
    {
        public ComplexOrderQuickEntryView()
        {
            // Builds the element tree from that markup before anything else in the view runs.
            InitializeComponent();
        }
    }
}
