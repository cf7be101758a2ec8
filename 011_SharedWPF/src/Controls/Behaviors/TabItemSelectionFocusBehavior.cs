/*
 * On each tab switch in a DXTabControl, records the selected tab's container as the focused
 * element in the tab control's focus scope.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;

namespace Shared.WPF.Controls.Behaviors;

public class TabItemSelectionFocusBehavior : Behavior<DXTabControl>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.SelectionChanged += OnTabControlSelectionChanged;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.SelectionChanged -= OnTabControlSelectionChanged;
        base.OnDetaching();
    }

    private void OnTabControlSelectionChanged(object sender, TabControlSelectionChangedEventArgs tabControlSelectionChangedEventArgs)
    {
        var tabItem = AssociatedObject.SelectedContainer;

        // When there is no selected container, focus is left as it was.
        if (tabItem != null)
        {
            FocusManager.SetFocusedElement(AssociatedObject, tabItem);
        }
    }
}
