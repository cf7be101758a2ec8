/*
 * Makes the Gantt tree-list data helpers react when a node's key field changes. The hierarchical
 * and template helpers both run a shared check before their base handling. A changed key refreshes
 * the view and returns false, which skips the base handler. The self-reference helper adds a
 * synthetic column name that returns the item itself, and it treats key changes as parent-ID
 * changes.
 */
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Gantt.Native {
    static class GanttHierarchicalDataHelperCore {
        /// <summary>
        /// With a property name, only a match against the key field name counts. With a null or
        /// empty name, meaning a whole-content change, the current key value is read and compared
        /// with node.Key. Returns false after refreshing and true otherwise.
        /// </summary>
        public static bool CheckKeyFieldNameOnNodeContentChanged(GanttView view, TreeListNodeBase nodeBase, string changedPropertyName) {
            var node = (GanttNode)nodeBase;
            if(!string.IsNullOrEmpty(changedPropertyName)) {
                if(changedPropertyName == view.ActualTaskKeyFieldName()) {
                    view.DoRefresh(false);
                    return false;
                }
            } else {
                if(!string.IsNullOrEmpty(view.ActualTaskKeyFieldName())) {
                    object key = view.DataProvider.GetNodeValue(node, view.ActualTaskKeyFieldName());
                    if(!object.Equals(key, node.Key)) {
                        view.DoRefresh(false);
                        return false;
                    }
                }
            }
            return true;
        }
    }
    internal sealed class GanttHierarchicalDataHelper : TreeListHierarchicalDataHelper {
        GanttView View { get { return (GanttView)base.View; } }

        public GanttHierarchicalDataHelper(GanttDataController controller, object dataSource) : base(controller, dataSource) { }
        internal override bool OnNodeContentChanged(TreeListNodeBase nodeBase, string changedPropertyName) {
            // The && short-circuits, so the base handler runs only when no refresh happened.
            return GanttHierarchicalDataHelperCore.CheckKeyFieldNameOnNodeContentChanged(View, nodeBase, changedPropertyName) &&
                base.OnNodeContentChanged(nodeBase, changedPropertyName);
        }
    }
    internal sealed class GanttHierarchicalDataTemplateHelper : TreeListHierarchicalDataTemplateHelper {
        GanttView View { get { return (GanttView)base.View; } }

        public GanttHierarchicalDataTemplateHelper(GanttDataController controller, object dataSource) : base(controller, dataSource) { }
        internal override bool OnNodeContentChanged(TreeListNodeBase nodeBase, string changedPropertyName) {
            return GanttHierarchicalDataHelperCore.CheckKeyFieldNameOnNodeContentChanged(View, nodeBase, changedPropertyName) &&
                base.OnNodeContentChanged(nodeBase, changedPropertyName);
        }
    }

    internal sealed class GanttSelfReferenceDataHelper : DevExpress.Data.TreeList.DataHelpers.TreeListSelfReferenceDataHelper {
        public GanttSelfReferenceDataHelper(GanttDataController controller, object dataSource) : base(controller, dataSource) { }
        protected override bool IsValidColumnName(string fieldName) {
            // The synthetic DX$GanttSelfColumn name is accepted even though no real column backs
            // it.
            return fieldName == "DX$GanttSelfColumn" || Columns[fieldName] != null;
        }
        public override object GetValue(object item, string fieldName) {
            if(item == null) return null;
            if(fieldName == "DX$GanttSelfColumn") return item;
            return base.GetValue(item, fieldName);
        }

        public override object GetValue(DevExpress.Data.TreeList.TreeListNodeBase node, string fieldName) {
            if(node == null)
                return null;
            // For a node, the self column yields its Content, matching the item overload, which
            // returns the item itself.
            if(fieldName == "DX$GanttSelfColumn")
                return node.Content;
            return GetValue(node, Columns[fieldName]);
        }
        protected override bool CheckParentIDChanging(DevExpress.Data.TreeList.TreeListNodeBase nodeBase, string memberName) {
            var node = (GanttNode)nodeBase;
            // A named change counts as a parent-ID change only for the key or parent field. An
            // unnamed change compares the stored key with the current key value before falling
            // back to the base check.
            if(!string.IsNullOrEmpty(memberName)) {
                return (memberName == this.KeyFieldName) || (memberName == this.ParentFieldName);
            }
            var keyFieldDataColumnInfo = Columns[KeyFieldName];
            if(keyFieldDataColumnInfo != null && !object.Equals(node.Key, this.GetValue(node, keyFieldDataColumnInfo)))
                return true;
            return base.CheckParentIDChanging(node, memberName);
        }
    }
}
