/*
 * Adds a behavior to resource token editors that fills the row's EditableResourceLinks while the
 * popup is open. On opening, every resource of the view is listed, using the task's existing link
 * data for resources already assigned to it and the resource's own editable data otherwise. On
 * closing, the list is cleared.
 */
using System.Linq;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Gantt.Native;
using System.Collections.ObjectModel;
using System.Collections.Generic;
namespace DevExpress.Xpf.Gantt {
	public class ResourceEditStyleSettings : TokenLookUpEditStyleSettings {
		public override void ApplyToEdit(BaseEdit editor) {
			base.ApplyToEdit(editor);
			var behaviors = Interaction.GetBehaviors(editor);
			// Prevents a second behavior from being added when the settings are applied to the
			// same editor again.
			if(!behaviors.Any(x => x is ResourceEditItemsSourceBehavior)) {
				behaviors.Add(new ResourceEditItemsSourceBehavior());
			}
		}
	}
	public sealed class ResourceEditItemsSourceBehavior : Behavior<PopupBaseEdit> {
		protected override void OnAttached() {
			base.OnAttached();
			AssociatedObject.PopupOpening += PopupOpening;
			AssociatedObject.PopupClosed += PopupClosed;
		}
		GanttRowData GetRowData() {
			if(AssociatedObject.DataContext is EditGridCellData cellData)
				return (GanttRowData)cellData.RowData;
			return (AssociatedObject.DataContext as EditForm.EditFormCellData)?.RowData.Source as GanttRowData;
		}
		void PopupOpening(object sender, OpenPopupEventArgs e) {
			GetRowData().Do(rowData => {
				var links = rowData.Node()?.ResourceLinks;
				// Keys links by resource so that each view resource can be matched to its link;
				// links with no resource data are left out, and with no node or links the
				// dictionary is empty.
				var linksDictionary = links?.Where(x => x.ResourceData != null).ToDictionary(x => x.ResourceData,
					x => x) ?? new Dictionary<GanttResourceData, GanttResourceLinkData>();
				rowData.EditableResourceLinks = new ReadOnlyCollection<EditableResourceLinkData>(((GanttView)rowData.View).Resources().Select(x =>
					linksDictionary.TryGetValue(x, out var l) ? l.EditableData : x.EditableData).ToList());
			});
		}
		void PopupClosed(object sender, ClosePopupEventArgs e) {
			GetRowData().Do(rowData => {
				rowData.EditableResourceLinks = null;
			});
		}
		protected override void OnDetaching() {
			base.OnDetaching();
			AssociatedObject.PopupOpening -= PopupOpening;
			AssociatedObject.PopupClosed -= PopupClosed;
		}
	}
}
