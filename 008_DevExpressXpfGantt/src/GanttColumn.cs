/*
 * Provides a Gantt grid column whose field binding can be derived from a task mapping chosen
 * through BindTo, along with the collection, band and band-layout types that hold such columns.
 * When BindTo changes or the column gets a new owner, UpdateBindingIfMapped asks the Gantt view
 * for the mapping data and sets FieldName and UnboundType from it. Any direct change to FieldName,
 * UnboundType or UnboundExpression clears a flag, so a binding the user set by hand is not
 * overwritten later. Bands create GanttColumn and GanttControlBand children.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Utils.Serializing;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.Gantt {
	public class GanttColumn : TreeListColumn {
		/// <summary>
		/// Starts true so the first BindTo or owner change can generate a binding. The change
		/// overrides below set it false once binding properties are edited directly.
		/// </summary>
		bool bindingGeneratedFromMapping = true;
		public static readonly DependencyProperty BindToProperty;
		static GanttColumn() {
			DependencyPropertyRegistrator<GanttColumn>.New()
				.Register(x => x.BindTo, out BindToProperty, null, d => d.UpdateBindingIfMapped(GanttView.TaskMappingsChange.All))
				.Attributes(Attributes.DXDescription, Attributes.Category("Data"))
				.OverrideDefaultStyleKey();
		}
		/// <summary>
		/// mappingToUpdate is a flag set. The column is rebuilt only when the change flag of its
		/// own BindTo overlaps it, so a change to an unrelated mapping leaves the column untouched.
		/// </summary>
		internal void UpdateBindingIfMapped(GanttView.TaskMappingsChange mappingToUpdate) {
			if(!bindingGeneratedFromMapping)
				return;
			// With a null BindTo, or with flags that do not overlap, the existing binding stays as
			// it is.
			if(BindTo == null || (BindTo.Value.ToMappingsChange() & mappingToUpdate) == 0)
				return;
			// Clearing Binding and UnboundExpression leaves FieldName and UnboundType as the only
			// inputs that drive the column's data.
			Binding = null;
			UnboundExpression = null;
			var ganttView = this.View();
			var mapping = ganttView == null ? null : ganttView.GetMappingData(BindTo.Value);
			// With no Gantt view yet, the column is reset to a bound column with an empty field
			// name until it is attached.
			if(ganttView == null) {
				UnboundType = UnboundColumnType.Bound;
				FieldName = string.Empty;
			} else if(mapping.HasMapping) {
				var realFieldName = mapping.AsPath();
				// A mapping with no usable path is shown as an unbound column, using the unbound
				// type and field name the mapping supplies.
				if(realFieldName == null) {
					UnboundType = mapping.UnboundColumnType;
					FieldName = mapping.UnboundColumnFieldName;
				} else {
					UnboundType = UnboundColumnType.Bound;
					FieldName = realFieldName;
				}
			} else {
				// With no mapping at all, the column falls back to the calculated field name and
				// unbound type from the mapping data.
				UnboundType = mapping.UnboundColumnType;
				FieldName = mapping.CalculatedColumnFieldName;
			}
			// Setting FieldName, UnboundType and UnboundExpression above runs the change
			// overrides, which clear the flag. Restoring it here keeps the column following later
			// mapping changes.
			bindingGeneratedFromMapping = true;
		}
		protected override void OnFieldNameChanged(string oldValue) {
			bindingGeneratedFromMapping = false;
			base.OnFieldNameChanged(oldValue);
		}
		protected override void OnUnboundTypeChanged() {
			bindingGeneratedFromMapping = false;
			base.OnUnboundTypeChanged();
		}
		internal override void OnUnboundExpressionChanged() {
			bindingGeneratedFromMapping = false;
			base.OnUnboundExpressionChanged();
		}
		protected override void OnOwnerChanged() {
			// Re-derives the binding from the new owner's mappings before the base handling runs.
			UpdateBindingIfMapped(GanttView.TaskMappingsChange.All);
			base.OnOwnerChanged();
		}
		[DXDescription("DevExpress.Xpf.Gantt.GanttColumn,BindTo"), Category("Data")]
		public GanttColumnBindingSource? BindTo {
			get { return (GanttColumnBindingSource?)GetValue(BindToProperty); }
			set { SetValue(BindToProperty, value); }
		}
	}
	static class GanttColumnExtensions {
		public static GanttView View(this GanttColumn column) {
			// A hard cast: it throws if the column's view is some other view type, and a null view
			// yields null, which UpdateBindingIfMapped checks for.
			return (GanttView)column.View;
		}
	}
	public class GanttColumnCollection : ColumnCollectionBase<GanttColumn> {
		public GanttColumnCollection(GanttControl gantt) : base(gantt) { }
	}
	[ContentProperty("Columns")]
	public class GanttControlBand : BandBase {
		[Description("Provides access to the band’s child band collection."), XtraSerializableProperty(true, true, true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Data")]
		[GridStoreAlwaysProperty]
		public ObservableCollectionCore<GanttControlBand> Bands { get { return (ObservableCollectionCore<GanttControlBand>)BandsCore; } }
		internal override IBandsCollection CreateBands() {
			return new BandCollection<GanttControlBand>(this);
		}
		[Description("Provides access to the band’s child column collection."), XtraSerializableProperty(true, true, true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Data")]
		[GridStoreAlwaysProperty]
		public ObservableCollectionCore<GanttColumn> Columns { get { return (ObservableCollectionCore<GanttColumn>)ColumnsCore; } }
		internal override IBandColumnsCollection CreateColumns() {
			return new BandColumnCollection<GanttColumn>(this);
		}
		protected override ColumnBase CreateColumn() { return new GanttColumn(); }
		protected override BandBase CreateBand() { return new GanttControlBand(); }
	}
	public class GanttControlBandsLayout : BandsLayoutBase {
		public ObservableCollectionCore<GanttControlBand> Bands { get { return (ObservableCollectionCore<GanttControlBand>)BandsCore; } }
		protected override void SetPrintWidth(BaseColumn column, double width) {
			GridPrintingHelper.SetPrintColumnWidth(column, width);
		}
		internal override BandsLayoutBase CloneAndFillEmptyBands() {
			// The base clone is followed by recomputing fixed bands and band positions with a
			// PrintLayoutAssigner, which replaces the regular layout assignment in the copy.
			BandsLayoutBase clone = base.CloneAndFillEmptyBands();
			LayoutAssigner assigner = new PrintLayoutAssigner();
			clone.UpdateFixedBands(assigner);
			clone.UpdateBandsPositions(assigner);
			return clone;
		}
	}
}
