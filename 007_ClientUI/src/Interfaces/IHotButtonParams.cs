/*
 * Read-only values that configure a hot button: its alignment, command, name and settings, and
 * whether it modifies an order or comes from a linked L2.
 */
using Client.UI.Data;
using Client.UI.Settings;

using System.Windows.Input;

namespace Client.UI.Interfaces
{
    public interface IHotButtonParams
    {
        public L2HBAlignment Alignment{ get; }
        public ICommand BtnCommand { get; }
        public string BtnName { get; }
        public bool IsModify { get; }
        public HBSettings hBSettings { get; }
        public bool IsFromLinkedL2 { get; }
    }
}
