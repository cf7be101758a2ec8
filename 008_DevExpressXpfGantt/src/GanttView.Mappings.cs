/*
 * Declares bit-flag enums that record which mappings of tasks, predecessor links, resources and
 * resource links have changed, along with a small Day struct that pairs a holiday flag with a
 * duration value.
 */
using System;
using DevExpress.Xpf.Gantt.iCalendar;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
namespace DevExpress.Xpf.Gantt {
	public partial class GanttView : TreeListView {
		struct Day {
			public bool IsHoliday;
			public TimeSpan DayDurationComplement;
		}
		[System.Flags]
		internal enum TaskMappingsChange {
			None = 0,
			StartDate = 1 << 0,
			FinishDate = 1 << 1,
			Duration = 1 << 2,
			Progress = 1 << 3,
			Name = 1 << 4,
			ChildNodes = 1 << 5,
			Key = 1 << 6,
			Parent = 1 << 7,
			PredecessorLinks = 1 << 8,
			BaselineStartDate = 1 << 9,
			BaselineFinishDate = 1 << 10,
			BaselineDuration = 1 << 11,
			ResourceLinks = 1 << 12,
			/// <summary>
			/// All sets every lower bit: (1 &lt;&lt; 13) - 1 is 8191, which covers the thirteen
			/// flags from StartDate to ResourceLinks.
			/// </summary>
			All = (1 << 13) - 1
		}
		[System.Flags]
		internal enum PredecessorLinkMappingsChange {
			None = 0,
			Task = 1 << 0,
			PredecessorTask = 1 << 1,
			LinkType = 1 << 2,
			Lag = 1 << 3,
			All = (1 << 4) - 1
		}
		[System.Flags]
		internal enum ResourceMappingsChange {
			None = 0,
			Name = 1 << 0,
			Key = 1 << 1,
			Color = 1 << 2,
			All = (1 << 3) - 1
		}
		[System.Flags]
		internal enum ResourceLinkMappingsChange {
			None = 0,
			Task = 1 << 0,
			Resource = 1 << 1,
			AllocationPercentage = 1 << 2,
			All = (1 << 3) - 1
		}
	}
}
