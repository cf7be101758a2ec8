/*
 * Saves a control layout to a memory stream and restores a layout from one.
 */
using System.IO;

namespace Client.UI.Interfaces
{
    public interface IDynamicLayoutControlService
    {
        MemoryStream SaveLayout();
        void RestoreLayout(MemoryStream ms);
    }
}
