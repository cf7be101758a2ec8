/*
 * Groups the attached table view's grid by its Expiry field once the view has loaded, so the
 * option rows appear under one group per expiry.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using System.Linq;
using System.Windows;
using System.Windows.Ink;

namespace Client.UI.Behaviors
{
    public class OptionChainFlyoutTableViewBehavior : Behavior<TableView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again if the view is re-added to the visual tree, and the grouping
            // call then runs again.
            this.AssociatedObject.Grid.GroupBy("Expiry", false);
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }
    }
}
