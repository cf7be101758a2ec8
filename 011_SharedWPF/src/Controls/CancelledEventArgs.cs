
namespace Shared.WPF.Controls;

/// <summary>
/// Carries the focused row handle and the one about to take its place; a handler sets Cancel to
/// keep the old row.
/// </summary>
public class CancelledEventArgs : EventArgs
{
    public CancelledEventArgs(int oldRowHandle, int newRowHandle)
    {
        OldRowHandle = oldRowHandle;
        NewRowHandle = newRowHandle;
    }

    public int OldRowHandle { get; }
    public int NewRowHandle { get; }
    public bool Cancel { get; set; }
}
