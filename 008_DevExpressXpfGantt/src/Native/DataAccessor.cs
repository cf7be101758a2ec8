/*
 * Bundles per-field read, write and raw-write delegates so callers can get and set named fields on
 * Gantt nodes and on connector, resource and resource-link items through one shape. Node access
 * goes through the view's task controller and node setters. The three satellite accessors share
 * one factory that looks up a property descriptor by field name in the matching controller's
 * columns and reads or writes the item's Content.
 */
using System;
using System.ComponentModel;
using DevExpress.Data.TreeList;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Gantt.Native;

namespace DevExpress.Xpf.Gantt.Native {
    /// <summary>
    /// SetValue and SetNonCalculatedValue are separate delegates: for nodes they map to
    /// SetNodeValue and SetNodeValueCore. For satellite data SetValue throws NotSupportedException,
    /// so callers must use SetNonCalculatedValue there.
    /// </summary>
    internal sealed class DataAccessor<TItem> {
        public Func<TItem, string, object> GetValue { get; }
        public Action<TItem, string, object> SetValue { get; }
        public Action<TItem, string, object> SetNonCalculatedValue { get; }

        internal DataAccessor(Func<TItem, string, object> getValue, Action<TItem, string, object> setValue, Action<TItem, string, object> setNonCalculatedValue) {
            GetValue = getValue;
            SetValue = setValue;
            SetNonCalculatedValue = setNonCalculatedValue;
        }
    }
    internal static class DataAccessor {
        public static DataAccessor<GanttNode> CreateNodeAccessor(GanttView view) {
            return new DataAccessor<GanttNode>(
                getValue: (item, fieldName) => view.TasksController().DataHelper.GetValue(item, fieldName),
                setValue: (item, fieldName, value) => view.SetNodeValue(item, fieldName, value),
                setNonCalculatedValue: (item, fieldName, value) => view.SetNodeValueCore(item, fieldName, value)
                );
        }
        /// <summary>
        /// An unknown field name gives a null descriptor: reads then return null and writes are
        /// silently skipped instead of throwing.
        /// </summary>
        static DataAccessor<TItemData> CreateDataAccessor<TItemData>(Func<string, PropertyDescriptor> getDescriptor) where TItemData : IItemData {
            return new DataAccessor<TItemData>(
                getValue: (item, fieldName) => getDescriptor(fieldName)?.GetValue(item.Content),
                setValue: (item, fieldName, value) => { throw new NotSupportedException(); },
                setNonCalculatedValue: (item, fieldName, value) => {
                    var descriptor = getDescriptor(fieldName);
                    if(descriptor == null)
                        return;
                    descriptor.SetValueFrom(item.Content, value);
                }
                );
        }
        public static DataAccessor<GanttConnectorData> CreateConnectorDataAccessor(GanttView view) {
            return CreateDataAccessor<GanttConnectorData>(fieldName => view.PredecessorLinksController().Columns[fieldName]?.PropertyDescriptor);
        }
        public static DataAccessor<GanttResourceData> CreateResourceDataAccessor(GanttView view) {
            return CreateDataAccessor<GanttResourceData>(fieldName => view.ResourcesController().Columns[fieldName]?.PropertyDescriptor);
        }
        public static DataAccessor<GanttResourceLinkData> CreateResourceLinkDataAccessor(GanttView view) {
            return CreateDataAccessor<GanttResourceLinkData>(fieldName => view.ResourceLinksController().Columns[fieldName]?.PropertyDescriptor);
        }
    }
}
