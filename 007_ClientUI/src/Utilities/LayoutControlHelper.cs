/*
 * Builds DevExpress layout editors for custom FIX fields and arranges them in horizontal rows.
 * GenerateControl creates an editor for a control type and wraps it in a LayoutItem.
 * SetControlProperties then binds that editor's value to the field's FixValue. GetLayoutGroup
 * finds the first visible row group that still has room, or supplies a new one and reports through
 * its out flag that the caller must add it. UpdateWindowSize refits the host window's width once
 * the layout has changed. The class also exposes an attached ControlType property and a reflection
 * handle to LayoutControl's non-public SetID method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Client.UI.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using System.Windows.Documents;
using System.Reflection;
using Client.UI.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace Client.UI.Utilities
{
    public static class LayoutControlHelper
    {
        /// <summary>
        /// Attached property that lets any element carry a ControlType, defaulting to the enum's
        /// default value.
        /// </summary>
        public static readonly DependencyProperty ControlTypeProperty = DependencyProperty.RegisterAttached("ControlType", typeof(ControlType), typeof(LayoutControlHelper), new PropertyMetadata(default(ControlType)));
        /// <summary>
        /// Resolved once when the class initializes; Single throws unless exactly one non-public
        /// two-parameter SetID method exists, which makes the first use of the class fail.
        /// </summary>
        public static MethodInfo info = typeof(LayoutControl).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Single(mi => mi.Name == "SetID" && mi.GetParameters().Length == 2);

        public static ControlType GetControlType(DependencyObject obj)
        {
            return (ControlType)obj.GetValue(ControlTypeProperty);
        }

        public static void SetControlType(DependencyObject obj, ControlType value)
        {
            obj.SetValue(ControlTypeProperty, value);
        }

        public static FrameworkElement GenerateControl(string id, ControlType type)
        {
            // The wrapper is named with id and given a minimum size so empty editors stay
            // clickable.
            var layoutItem = new LayoutItem() { MinHeight = 25, MinWidth = 105, Name = id };

            FrameworkElement control = null;
            // Unknown types yield an ExtraLayoutGroup, which is returned bare because it is a
            // LayoutGroup; the wrapper item is then discarded.
            switch (type)
            {
                case ControlType.SpinButton:
                    control = new SpinEdit();
                    break;
                case ControlType.CheckBox:
                    control = new CheckEdit();
                    break;
                case ControlType.DateTime:
                    control = new DateEdit();
                    break;
                case ControlType.TextBox:
                    control = new TextEdit();
                    break;
                default:
                    control = new ExtraLayoutGroup();
                    break;
            }

            if (control is LayoutGroup)
            {
                return control;
            }

            layoutItem.Content = control;
            return layoutItem;
        }

        /// <summary>
        /// Expects item.Content to be a BaseEdit, as produced by GenerateControl for the editor
        /// types.
        /// </summary>
        public static void SetControlProperties(LayoutItem item, CustomFixFieldModel field)
        {
            // PropertyChanged pushes each edit into FixValue immediately instead of waiting for
            // focus loss.
            var binder = new Binding
            {
                Path = new PropertyPath("FixValue"),
                Source = field,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };

            // A fresh ControlProperties replaces any earlier one, so mask settings from a previous
            // call are lost.
            field.Properties = new ControlProperties();

            var editor = item.Content as BaseEdit;
            // The field name doubles as placeholder text and tooltip.
            editor.NullText = field.FieldName;
            editor.ToolTip = field.FieldName;

            // CheckEdit shows the field name as its caption. DateEdit gets a fixed mask. SpinEdit
            // and TextEdit keep only the common settings.
            switch (item.Content)
            {
                case CheckEdit checkEdit:
                    checkEdit.Content = field.FieldName;
                    break;
                case DateEdit dateEdit:
                    // The chained assignments record the mask on both the editor and the field's
                    // properties.
                    dateEdit.Mask = field.Properties.Mask = "dd/MMM/yyyy";
                    dateEdit.MaskUseAsDisplayFormat = field.Properties.MaskUseAsDisplayFormat = true;
                    break;
                case TextEdit textEdit:
                    break;
            }

            (item.Content as FrameworkElement).SetBinding(BaseEdit.EditValueProperty, binder);
            (item.Content as FrameworkElement).DataContext = field;
        }

        public static void UpdateWindowSize(LayoutControl layoutcontrol)
        {
            Window dimMainWindow = Window.GetWindow(layoutcontrol);

            // LevelII windows are left at their current size.
            if (!(dimMainWindow is LevelIIWindow))
            {
                // Deferred through the dispatcher so it runs after pending layout work. Setting
                // Width then Manual fits the width to content once and then lets the user resize
                // freely.
                dimMainWindow.Dispatcher.BeginInvoke((Action)(() =>
                   {
                       dimMainWindow.SizeToContent = SizeToContent.Width;
                       dimMainWindow.SizeToContent = SizeToContent.Manual;
                   }));
            }
        }

        /// <summary>
        /// Only the control's direct visual children are examined. Top-level LayoutItems are
        /// skipped when looking for a row with spare room.
        /// </summary>
        public static LayoutGroup GetLayoutGroup(LayoutControl View, string id, out bool isAddNewLayoutGroup, int rowSize)
        {
            var childElements = GetVisibleChildren(View)
                .OfType<FrameworkElement>()
                .ToList();

            isAddNewLayoutGroup = false;

            // An empty control always needs a new group, flagged for the caller to add.
            if (childElements == null || childElements.Count == 0)
            {
                isAddNewLayoutGroup = true;
                return GetNewLayoutGroup(id);
            }

            else
            {
                int loopCounter = 0;

                foreach (var element in childElements)
                {
                    loopCounter++;

                    if (!(element is LayoutItem))
                    {
                        var childItems = GetVisibleChildren(element)
                       .OfType<FrameworkElement>()
                       .ToList();

                        // The list is never null here. A group is reused when it holds fewer
                        // visible items than rowSize; for example, with rowSize 3, rows of 3 and 2
                        // items return the second.
                        if (childItems == null || childItems.Count < rowSize)
                        {
                            isAddNewLayoutGroup = false;
                            return element as LayoutGroup;
                        }

                        else
                        {
                            // A full group as the last child ends the search with a new group. The
                            // code after the loop covers the case where the last child is a
                            // LayoutItem.
                            if (loopCounter >= childElements.Count)
                            {
                                isAddNewLayoutGroup = true;
                                return GetNewLayoutGroup(id);
                            }
                        }
                    }
                }

                isAddNewLayoutGroup = true;
                return GetNewLayoutGroup(id);
            }
        }

        /// <summary>
        /// Collects visible LayoutItem and LayoutGroup direct children only; other elements and
        /// deeper descendants are ignored.
        /// </summary>
        private static List<FrameworkElement> GetVisibleChildren(DependencyObject parent)
        {
            List<FrameworkElement> allTheChildren = new List<FrameworkElement>();

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                if (child is LayoutItem && ((LayoutItem)child).IsVisible)
                {
                    allTheChildren.Add(child as LayoutItem);
                }
                else if (child is LayoutGroup && ((LayoutGroup)child).IsVisible)
                {
                    allTheChildren.Add(child as LayoutGroup);
                }
            }

            return allTheChildren;
        }

        private static LayoutGroup GetNewLayoutGroup(string id)
        {
            var layoutGroup = new ExtraLayoutGroup
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                Name = "Group_" + id
            };

            // Gives the group its own name scope so names registered inside it are scoped to that
            // group.
            NameScope.SetNameScope(layoutGroup, new NameScope());

            return layoutGroup;
        }
    }
}
