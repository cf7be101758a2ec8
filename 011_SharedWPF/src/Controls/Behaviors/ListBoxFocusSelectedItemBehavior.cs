/*
 * Attached behavior that, once set to true on a ListBox, scrolls its selected item into view and
 * focuses that item's container when the list loads. The change callback only hooks the Loaded
 * event, and the Loaded handler queues the scroll and focus on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Shared.WPF.Controls.Behaviors;

public static class ListBoxFocusSelectedItemBehavior
{
    public static readonly DependencyProperty FocusSelectedItemProperty =
        DependencyProperty.RegisterAttached(
            "FocusSelectedItem",
            typeof(bool),
            typeof(ListBoxFocusSelectedItemBehavior),
            new PropertyMetadata(false, OnFocusSelectedItemChanged));

    public static bool GetFocusSelectedItem(DependencyObject obj)
    {
        return (bool) obj.GetValue(FocusSelectedItemProperty);
    }

    public static void SetFocusSelectedItem(DependencyObject obj, bool value)
    {
        obj.SetValue(FocusSelectedItemProperty, value);
    }

    private static void OnFocusSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var listBox = d as ListBox;
        // Targets that are not a ListBox, and a false value, do nothing here.
        if (listBox != null && (bool) e.NewValue)
        {
            // Subscribe to the Loaded event to ensure the item is available
            listBox.Loaded += ListBox_Loaded;
        }
    }

    private static void ListBox_Loaded(object sender, RoutedEventArgs e)
    {
        var listBox = sender as ListBox;
        if (listBox != null && listBox.SelectedItem != null)
        {
            // Use Dispatcher to defer the focus operation to a later time
            listBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                listBox.ScrollIntoView(listBox.SelectedItem);
                var item = listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as ListBoxItem;
                // ContainerFromItem gives null when no ListBoxItem exists for the item, for
                // example one not yet generated, and focus is then skipped.
                if (item != null)
                {
                    item.Focus();
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
