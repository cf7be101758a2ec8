/*
 * Abstract settings describing how a window is opened and closed. Subclasses must supply ViewName,
 * IsWindowAllowed and NumberOfWindowsAllowed.
 */
using System;

namespace Shared.WPF.Extensions
{
    public abstract class WindowBase
    {
        public virtual string ParentIdentifier { get; set; } = "";
        public abstract string ViewName { get; set; }
        /// <summary>
        /// Each instance gets a fresh GUID with its hyphens replaced by underscores.
        /// </summary>
        public virtual string UniqueIdentifier { get; set; } = Guid.NewGuid().ToString().Replace('-', '_');

        public virtual bool ShowOnNewThread { get; set; }
        public virtual bool IsShowAsDialog { get; set; }
        public virtual bool OnClosedShutdownApp { get; set; }
        public virtual bool ConfirmBeforeClosing { get; set; }
        public virtual bool DoOtherWindowsFollowState { get; set; }
        public virtual string CloseConfirmationMessage { get; set; } = "";
        public virtual bool IsSingleInstance { get; set; }
        public abstract bool IsWindowAllowed { get; set; }
        public abstract int NumberOfWindowsAllowed { get; set; }
    }

}
