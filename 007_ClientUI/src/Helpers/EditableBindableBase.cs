namespace Client.Global.Helper
{
    /// <summary>
    /// The settings classes' base under the name they import; the editing logic is the shared
    /// library's.
    /// </summary>
    public class EditableBindableBase : Shared.WPF.Extensions.EditableBindableBase
    {
    }

    public class EditableBindableBase<T> : Shared.WPF.Extensions.EditableBindableBase<T> where T : struct
    {
    }
}
