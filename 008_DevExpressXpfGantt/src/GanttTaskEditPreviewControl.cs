/*
 * Declares five empty preview controls, each passing itself as the type argument of
 * TaskPreviewControlBase so the base's static constructor overrides that control's own default
 * style key.
 */
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.Gantt {
    public class GanttTaskEditPreviewControl : TaskPreviewControlBase<GanttTaskEditPreviewControl> {
    }
    public class GanttSummaryTaskEditPreviewControl : TaskPreviewControlBase<GanttSummaryTaskEditPreviewControl> {
    }
    public class GanttTaskProgressEditPreviewControl : TaskPreviewControlBase<GanttTaskProgressEditPreviewControl> {
    }
    public class GanttSummaryTaskProgressEditPreviewControl : TaskPreviewControlBase<GanttSummaryTaskProgressEditPreviewControl> {
    }
    public class GanttMilestoneEditPreviewControl : TaskPreviewControlBase<GanttMilestoneEditPreviewControl> {
    }
}
