/*
 * Groups the view's mapping-data properties by what they describe (tasks, task hierarchy,
 * predecessor links, resources and resource links). It also supplies a bag of replaceable
 * delegates for task fields. For each task field, TaskMappingsChange holds a setter onto
 * GanttNode, a converter from a raw source value, a getter and a default-mapping flag. Each of
 * these is a public field, so any one can be reassigned. The iterator methods yield properties of
 * this partial class lazily, so every enumeration reads their current values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
namespace DevExpress.Xpf.Gantt {
	public partial class GanttView : TreeListView {
		#region Helper

		/// <summary>
		/// Delegates are fields holding default lambdas, so a caller can swap one behavior without
		/// subclassing. The scalar getters default to the type's default (zero span, 0.0 or null),
		/// and every DoNotSetDefault flag returns false.
		/// </summary>
		internal class TaskMappingsChange {
			public Action<GanttNode, TimeSpan> SetDuration = (item, value) => item.Duration = value;
			/// <summary>
			/// GetValueOrDefault turns a value GanttConvert cannot convert into TimeSpan.Zero, so
			/// this converter never returns null.
			/// </summary>
			public Func<object, TimeSpan> ToTimeSpan = x => GanttConvert.ToTimeSpan(x).GetValueOrDefault();
			public Func<GanttNode, TimeSpan> GetDuration = x => default(TimeSpan);
			public Func<bool> DoNotSetDefaultDurationMapping = () => false;

			public Action<GanttNode, double> SetProgress = (item, value) => item.Progress = value;
			/// <summary>
			/// Same pattern: an unconvertible progress value becomes 0.0.
			/// </summary>
			public Func<object, double> ToProgress = x => GanttConvert.ToProgress(x).GetValueOrDefault();
			public Func<GanttNode, double> GetProgress = x => default(double);
			public Func<bool> DoNotSetDefaultProgressMapping = () => false;

			public Action<GanttNode, string> SetName = (item, value) => item.Name = value;
			/// <summary>
			/// Null stays null instead of throwing; any other object goes through its own ToString,
			/// so the integer 5 becomes "5".
			/// </summary>
			public Func<object, string> ToString = x => x == null ? null : x.ToString();
			public Func<GanttNode, string> GetName = x => null;
			public Func<bool> DoNotSetDefaultNameMapping = () => false;

			/// <summary>
			/// Children come from an IChildNodesSelector. The default mapping is Right(null), the
			/// selector branch with no selector, whereas predecessor and resource links default to
			/// a Left field name.
			/// </summary>
			public Func<IChildNodesSelector, object, IEnumerable> GetChildNodes = (selector, content) => selector.SelectChildren(content);
			public Func<Either<string, IChildNodesSelector>> GetChildNodesMapping = () => Either<string, IChildNodesSelector>.Right(null);
			/// <summary>
			/// These defaults throw NotSupportedException, so a delegate must be assigned before
			/// any of them is invoked.
			/// </summary>
			public Action<GanttNode> SetChildNodes = x => { throw new NotSupportedException(); };
			public Func<GanttNode, object> GetChildNodes2 = x => { throw new NotSupportedException(); };
			public Action<GanttNode, object> SetChildNodes2 = (node, value) => { throw new NotSupportedException(); };
			public Func<string> GetKeyFieldName = () => "Id";
			public Func<bool> DoNotSetDefaultKeyFieldName = () => false;
			public Func<string> GetParentFieldName = () => "ParentId";

			public Func<IPredecessorLinksSelector, object, IEnumerable> GetPredecessorLinks = (selector, content) => selector.SelectLinks(content);
			public Func<Either<string, IPredecessorLinksSelector>> GetPredecessorLinksMapping = () => Either.AsLeft("PredecessorLinks");
			public Func<bool> DoNotSetDefaultPredecessorLinksMapping = () => false;

			public Action<GanttNode, DateTime?> SetBaselineStartDate = (item, value) => item.BaselineStartDate = value;
			/// <summary>
			/// Yields the converted date when GanttConvert produced one and null otherwise, so an
			/// absent baseline date stays null instead of collapsing to a default as the TimeSpan
			/// converters do.
			/// </summary>
			public Func<object, DateTime?> ToDateTimeNullable = x => { var result = GanttConvert.ToDateTime(x); return result.HasValue ? result : (DateTime?)null; };
			public Func<GanttNode, DateTime?> GetBaselineStartDate = x => (DateTime?)null;
			public Func<bool> DoNotSetDefaultBaselineStartDateMapping = () => false;

			public Action<GanttNode, DateTime?> SetBaselineFinishDate = (item, value) => item.BaselineFinishDate = value;
			public Func<object, DateTime?> ToBaselineFinishDateNullable = x => { var result = GanttConvert.ToDateTime(x); return result.HasValue ? result : (DateTime?)null; };
			public Func<GanttNode, DateTime?> GetBaselineFinishDate = x => (DateTime?)null;
			public Func<bool> DoNotSetDefaultBaselineFinishDateMapping = () => false;

			public Action<GanttNode, TimeSpan> SetBaselineDuration = (item, value) => item.BaselineDuration = value;
			public Func<object, TimeSpan> ToBaselineTimeSpan = x => GanttConvert.ToTimeSpan(x).GetValueOrDefault();
			public Func<GanttNode, TimeSpan> GetBaselineDuration = x => default(TimeSpan);
			public Func<bool> DoNotSetDefaultBaselineDurationMapping = () => false;

			public Func<IResourceLinksSelector, object, IEnumerable> GetResourceLinks = (selector, content) => selector.SelectResourceLinks(content);
			public Func<Either<string, IResourceLinksSelector>> GetResourceLinksMapping = () => Either.AsLeft("ResourceLinks");
			public Func<bool> DoNotSetDefaultResourceLinksMapping = () => false;
		}
		/// <summary>
		/// These three types have no members here; as type arguments to IMappingData they keep
		/// predecessor-link, resource and resource-link mapping sets distinct from task mappings.
		/// </summary>
		internal class PredecessorLinkMappingsChange {
		}
		internal class ResourceMappingsChange {
		}
		internal class ResourceLinkMappingsChange {
		}
		/// <summary>
		/// Pairs each GanttColumnBindingSource with the task mapping data behind it, nine pairs in
		/// all; child nodes, key, parent and predecessor links are not among them.
		/// </summary>
		public IEnumerable<Mapping_MappingData> GetFieldNameMappingData() {
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.StartDate, MappingData = TaskStartDateMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.FinishDate, MappingData = TaskFinishDateMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.Duration, MappingData = TaskDurationMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.Progress, MappingData = TaskProgressMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.Name, MappingData = TaskNameMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.BaselineStartDate, MappingData = TaskBaselineStartDateMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.BaselineFinishDate, MappingData = TaskBaselineFinishDateMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.BaselineDuration, MappingData = TaskBaselineDurationMappingData };
			yield return new Mapping_MappingData { Mapping = GanttColumnBindingSource.ResourceLinks, MappingData = TaskResourceLinksSelectorData };
		}
		/// <summary>
		/// A one-element subset of GetPredecessorLinkMappingData holding only its task mapping;
		/// GetResourceLinkTaskMappingData below does the same for resource links.
		/// </summary>
		internal IEnumerable<IMappingData<PredecessorLinkMappingsChange>> GetPredecessorLinkTaskMappingData() {
			yield return PredecessorLinkTaskMappingData;
		}
		internal IEnumerable<IMappingData<ResourceLinkMappingsChange>> GetResourceLinkTaskMappingData() {
			yield return ResourceLinkTaskMappingData;
		}
		/// <summary>
		/// Only the child-node selector and the parent field name are yielded. The key field name
		/// is left out here, though GetTaskMappingData includes it.
		/// </summary>
		internal IEnumerable<IMappingData<TaskMappingsChange>> GetTaskHierarchyMappingData() {
			yield return TaskChildNodesSelectorData;
			yield return TaskParentFieldNameData;
		}
		/// <summary>
		/// The full set of thirteen task entries, in this fixed order. The properties are read only
		/// as the consumer advances, so stopping early leaves later ones unread.
		/// </summary>
		internal IEnumerable<IMappingData<TaskMappingsChange>> GetTaskMappingData() {
			yield return TaskStartDateMappingData;
			yield return TaskFinishDateMappingData;
			yield return TaskDurationMappingData;
			yield return TaskProgressMappingData;
			yield return TaskNameMappingData;
			yield return TaskChildNodesSelectorData;
			yield return TaskKeyFieldNameData;
			yield return TaskParentFieldNameData;
			yield return TaskPredecessorLinksSelectorData;
			yield return TaskBaselineStartDateMappingData;
			yield return TaskBaselineFinishDateMappingData;
			yield return TaskBaselineDurationMappingData;
			yield return TaskResourceLinksSelectorData;
		}
		internal IEnumerable<IMappingData<PredecessorLinkMappingsChange>> GetPredecessorLinkMappingData() {
			yield return PredecessorLinkTaskMappingData;
			yield return PredecessorLinkPredecessorTaskMappingData;
			yield return PredecessorLinkLinkTypeMappingData;
			yield return PredecessorLinkLagMappingData;
		}
		/// <summary>
		/// Resources map name, key and color; resource links below map task, resource and
		/// allocation percentage.
		/// </summary>
		internal IEnumerable<IMappingData<ResourceMappingsChange>> GetResourceMappingData() {
			yield return ResourceNameMappingData;
			yield return ResourceKeyMappingData;
			yield return ResourceColorMappingData;
		}
		internal IEnumerable<IMappingData<ResourceLinkMappingsChange>> GetResourceLinkMappingData() {
			yield return ResourceLinkTaskMappingData;
			yield return ResourceLinkResourceMappingData;
			yield return ResourceLinkAllocationPercentageMappingData;
		}

		#endregion helper
	}
}
