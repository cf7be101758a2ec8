/*
 * Extends a DevExpress LayoutControl so fields can be added to and removed from the running layout
 * through messenger messages. Both messages and listeners use the UniqueKey as the token, with
 * null mapped to "". Changing UniqueKey or TicketRowSize re-registers the listeners. Incoming
 * messages are marshalled onto the dispatcher captured in OnAttached. They move items out of
 * AvailableItems into generated groups, or generate new controls from CustomFixFieldModel data.
 * Outgoing Add messages report the names of items that become available, or that are already
 * available when customization starts. Layout is saved to and restored from XML. Each field item
 * carries a ControlType attribute, and on read it is matched back to its model by the name
 * FieldName_FixTag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Client.UI.Controls;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Messages;
using Client.UI.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.LayoutControl;

namespace Client.UI.Services;

public class DynamicLayoutService : ServiceBase, IDynamicLayoutControlService
{
    public static readonly DependencyProperty UniqueKeyProperty =
        DependencyProperty.Register("UniqueKey", typeof(string), typeof(DynamicLayoutService),
            new PropertyMetadata(OnUniqueKeySetCallBack));

    /// <summary>
    /// Shares the UniqueKey callback, so a change to the row size also re-registers the message
    /// listeners.
    /// </summary>
    public static readonly DependencyProperty TicketRowSizeProperty =
        DependencyProperty.Register("TicketRowSize", typeof(int), typeof(DynamicLayoutService),
            new PropertyMetadata(OnUniqueKeySetCallBack));

    private Dispatcher _dispatcher;
    /// <summary>
    /// Counter for naming unnamed groups; the first is named "Group1", and the counter then moves
    /// to 2.
    /// </summary>
    private int _groupNo = 1;

    /// <summary>
    /// Set by GetLayoutGroup through its out parameter; when true, the returned group is new and
    /// still has to be added to the control.
    /// </summary>
    private bool _isAddNewLayoutGroup = true;

    private DevExpress.Xpf.LayoutControl.LayoutControl _layoutControl;

    private ExtraLayoutGroup _dynamicLayoutGroupPanel;

    public string UniqueKey
    {
        get { return (string)GetValue(UniqueKeyProperty); }
        set { SetValue(UniqueKeyProperty, value); }
    }
    public int TicketRowSize
    {
        get { return (int)GetValue(TicketRowSizeProperty); }
        set { SetValue(TicketRowSizeProperty, value); }
    }
    protected override void OnAttached()
    {
        base.OnAttached();
        if (AssociatedObject is DevExpress.Xpf.LayoutControl.LayoutControl layoutControl)
        {
            _layoutControl = layoutControl;
            layoutControl.WriteElementToXML += lc_WriteElementToXML;
            layoutControl.ReadElementFromXML += lc_ReadElementFromXML;
            layoutControl.IsCustomizationChanged += View_IsCustomizationChanged;
            layoutControl.AvailableItems.CollectionChanged += AvailableItems_CollectionChanged;
            layoutControl.Unloaded += _layoutControl_Unloaded;
            layoutControl.SizeChanged += _layoutControl_SizeChanged;
            // Captured on the attaching thread, which is the thread that owns the control, so
            // later message handlers can post their work back to it.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }
    }

    /// <summary>
    /// Skipped until the control is loaded, so early size changes do nothing.
    /// </summary>
    private void _layoutControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_layoutControl.IsLoaded)
        {
            _layoutControl.UpdateWindowSize();
        }
    }
    /// <summary>
    /// Detaches every handler hooked in OnAttached, including this one.
    /// </summary>
    private void _layoutControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _layoutControl.WriteElementToXML -= lc_WriteElementToXML;
        _layoutControl.ReadElementFromXML -= lc_ReadElementFromXML;
        _layoutControl.IsCustomizationChanged -= View_IsCustomizationChanged;
        _layoutControl.AvailableItems.CollectionChanged -= AvailableItems_CollectionChanged;
        _layoutControl.Unloaded -= _layoutControl_Unloaded;
        _layoutControl.SizeChanged -= _layoutControl_SizeChanged;
    }
    private static void OnUniqueKeySetCallBack(
    DependencyObject sender,
    DependencyPropertyChangedEventArgs e)
    {
        (sender as DynamicLayoutService).ListenToMessages();
    }
    private void AvailableItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions are reported. For example, if one unnamed LayoutGroup is added, it is
        // named "Group1" and then announced.
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            IEnumerable<FrameworkElement> items = e.NewItems.OfType<FrameworkElement>();
            if (items != null)
            {
                // Only the first FrameworkElement among the new items is named and announced.
                var item = items.FirstOrDefault();
                if (item is LayoutGroup layoutGroup && string.IsNullOrEmpty(layoutGroup.Name))
                {
                    item.Name = $"Group{_groupNo++}";
                }
                Messenger.Default.Send(new ControlItemMessage(item.Name, ActionArg.Add), UniqueKey??"");
            }
        }
    }
    private void ListenToMessages()
    {
        // Drops earlier registrations first, so repeated property changes do not stack duplicate
        // handlers.
        Messenger.Default.Unregister(this);
        DevExpress.Mvvm.MessengerExtensions.Register(Messenger.Default, this, UniqueKey??"",  (ControlItemMessage message) =>
        {
            // Modify moves the named item out of AvailableItems and into a layout group, using the
            // message's item name as the id.
            if (message.Action == ActionArg.Modify)
            {
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    FrameworkElement item =
                        _layoutControl.AvailableItems.FirstOrDefault(x => x.Name == message.Item);
                    _layoutControl.AvailableItems.Remove(item);
                    AddControlInDynmaicLayout(item, message.Item);
                }));
            }
            else if (message.Action == ActionArg.Remove)
            {
                // Remove takes the item out of AvailableItems and removes its name from whichever
                // nested group registered it.
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    FrameworkElement item =
                        _layoutControl.AvailableItems.FirstOrDefault(x => x.Name == message.Item);
                    _layoutControl.AvailableItems.Remove(item);
                    UnregisterFromLayout(message.Item);
                }));
            }
        });
        // Add carries a field model, from which a new control is generated and placed.
        DevExpress.Mvvm.MessengerExtensions.Register(Messenger.Default, this, UniqueKey ?? "", (DynamicControlItemMessage message) =>
        {
            if (message.Action == ActionArg.Add)
            {
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateAutoGeneratedUI(message.Item);
                }));
            }
        } );
    }

    private void View_IsCustomizationChanged(object sender, EventArgs e)
    {
        // Only entering customization resends the list of available item names; leaving it sends
        // nothing.
        if (_layoutControl.IsCustomization)
        {
            foreach (FrameworkElement task in _layoutControl.AvailableItems)
            {
                Messenger.Default.Send(new ControlItemMessage(task.Name, ActionArg.Add), UniqueKey??"");
            }
        }
    }

    private void lc_WriteElementToXML(object sender, LayoutControlWriteElementToXMLEventArgs e)
    {
        if (e.Element is LayoutItem layoutItem)
        {
            // Only items whose content's DataContext is a CustomFixFieldModel get the ControlType
            // attached property, written as the "ControlType" XML attribute.
            if (((layoutItem.Content as FrameworkElement).DataContext is CustomFixFieldModel dataContext))
            {
                LayoutControlHelper.SetControlType(e.Element, dataContext.FieldType);
                ((DependencyObject)e.Element).WritePropertyToXML(e.Xml, LayoutControlHelper.ControlTypeProperty, "ControlType");
            }
        }
    }

    private void lc_ReadElementFromXML(object sender, LayoutControlReadElementFromXMLEventArgs e)
    {
        var element = e.Element;
        if (element is LayoutItem item)
        {
            // Requires the control's DataContext to implement ISupportLayoutCustomization. A model
            // with FieldName "Price" and FixTag "7" matches the item named "Price_7", and its
            // properties are applied to the restored item.
            CustomFixFieldModel control = (_layoutControl.DataContext as ISupportLayoutCustomization)
                .AvailableControls.FirstOrDefault(x => item.Name == x.FieldName+"_"+x.FixTag);
            if (control != null)
            {
                LayoutControlHelper.SetControlProperties(item, control);
            }
        }
    }

    private void UpdateAutoGeneratedUI(CustomFixFieldModel customField)
    {
        if (customField == null)
        {
            return;
        }
        // Builds the same FieldName_FixTag id that lc_ReadElementFromXML matches against, so
        // generated items can be restored from saved XML.
        string id = customField.FieldName + "_" + customField.FixTag;
        AddControlInDynmaicLayout(GenerateControl(id, customField), id);
        // Re-runs layout optimization after each inserted control.
        _layoutControl.OptimizeLayout();
    }

    private void AddControlInDynmaicLayout(FrameworkElement layoutItem, string id)
    {

        // Whole groups go straight onto the control's root children.
        if (layoutItem is ExtraLayoutGroup group)
        {
            _layoutControl.Children.Add(group);
        }
        else
        {
            // GetLayoutGroup uses the id and TicketRowSize to pick or create the group that will
            // hold the item.
            _dynamicLayoutGroupPanel = (ExtraLayoutGroup)LayoutControlHelper.GetLayoutGroup(_layoutControl, id, out _isAddNewLayoutGroup,TicketRowSize);
            // Inserted at index 0, so the newest item comes first in its group.
            _dynamicLayoutGroupPanel.Children.Insert(0, layoutItem);
            // The name is registered in the group's namescope so UnregisterItem can later find it
            // with FindName.
            _dynamicLayoutGroupPanel.RegisterName(layoutItem.Name, layoutItem);
            if (_isAddNewLayoutGroup)
            {
                _layoutControl.Children.Add(_dynamicLayoutGroupPanel);
                _layoutControl.RegisterName(_dynamicLayoutGroupPanel.Name, _dynamicLayoutGroupPanel);
            }
        }

    }

    private FrameworkElement GenerateControl(string id, CustomFixFieldModel control)
    {
        var element = LayoutControlHelper.GenerateControl(id, control.FieldType);
        LayoutControlHelper.SetControlProperties(element as LayoutItem, control);
        return element;
    }
    private void UnregisterFromLayout(string name)
    {
        // Walks the top-level groups in order and stops at the first one where the name is found.
        foreach (object task in _layoutControl.Children)
        {
            if (task is LayoutGroup group)
            {
                if (UnregisterItem(group, name))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Depth-first search: returns true once some group, or a nested group inside it, has the name
    /// registered and removes it.
    /// </summary>
    private bool UnregisterItem(LayoutGroup group, string name)
    {
        if (group.FindName(name) != null)
        {
            group.UnregisterName(name);
            return true;
        }
        else
        {
            foreach (object task in group.Children)
            {
                if (task is LayoutGroup innerGroup)
                {
                    if (UnregisterItem(innerGroup, name))
                    {
                        return true;
                    }
                }

            }
        }
        return false;
    }
    void IDynamicLayoutControlService.RestoreLayout(MemoryStream ms)
    {
        // Reads from the stream's current position. A stream returned by SaveLayout is left at its
        // end, so it has to be rewound first.
        XmlReader reader = XmlReader.Create(ms);
        _layoutControl.ReadFromXML(reader);
        reader.Close();
    }

    MemoryStream IDynamicLayoutControlService.SaveLayout()
    {
        MemoryStream ms = new MemoryStream();
        // XmlWriter.Create leaves the stream open on Close by default, so the returned stream can
        // still be used after the writer is closed.
        XmlWriter writer = XmlWriter.Create(ms);
        _layoutControl.WriteToXML(writer);
        writer.Close();
        return ms;
    }
}
