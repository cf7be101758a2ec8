/*
 * Gives each preview control its own default style: the generic base's static constructor runs
 * once per TControl and overrides that type's style key.
 */
using DevExpress.Mvvm.UI.Native;

using System.Windows.Controls;
namespace DevExpress.Xpf.Gantt {
    public abstract class TaskPreviewControlBase : Control {
    }
    public abstract class TaskPreviewControlBase<TControl> : TaskPreviewControlBase where TControl : TaskPreviewControlBase<TControl> {
        static TaskPreviewControlBase() {
            DependencyPropertyRegistrator<TControl>.New().OverrideDefaultStyleKey();
        }
    }
}
