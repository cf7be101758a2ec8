/*
 * Gates selection changes on a DevExpress data control. Each new item is passed to
 * SelectionChangedDelegate, and a false answer puts the previously accepted item back.
 * PreviousSelectedItem holds the last accepted selection, and the handler both reads it and writes
 * it.
 */
using System;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;

namespace Shared.WPF.Controls.Behaviors;

public class SelectionChangeHandlerBehavior : Behavior<DataControlBase>
{
    public static readonly DependencyProperty SelectionChangedDelegateProperty = DependencyProperty.Register("SelectionChangedDelegate",
        typeof(Func<dynamic, bool>), typeof(SelectionChangeHandlerBehavior));

    public static readonly DependencyProperty PreviousSelectedItemProperty = DependencyProperty.Register("PreviousSelectedItem",
        typeof(object), typeof(SelectionChangeHandlerBehavior));

    public Func<dynamic, bool> SelectionChangedDelegate
    {
        get { return (Func<dynamic, bool>) GetValue(SelectionChangedDelegateProperty); }
        set { SetValue(SelectionChangedDelegateProperty, value); }
    }

    /// <summary>
    /// This starts as null until a change is accepted, so rejecting the very first change clears
    /// the selection.
    /// </summary>
    public object PreviousSelectedItem
    {
        get { return GetValue(PreviousSelectedItemProperty); }
        set { SetValue(PreviousSelectedItemProperty, value); }
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.SelectedItemChanged += OnSelectionChanged;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.SelectedItemChanged -= OnSelectionChanged;
    }

    private void OnSelectionChanged(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
    {
        var newItem = AssociatedObject.SelectedItem;

        // With no delegate set, Invoke is skipped and null is not equal to false, so the change is
        // accepted. Example: with A stored, a delegate returning false for B sets SelectedItem
        // back to A.
        if (SelectionChangedDelegate?.Invoke(newItem) == false)
        {
            AssociatedObject.SelectedItem = PreviousSelectedItem;
        }
        else
        {
            PreviousSelectedItem = newItem;
        }
    }
}
