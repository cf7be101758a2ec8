namespace Client.UI.Interfaces
{
    /// <summary>
    /// Exposes a settable reference id for an object whose state is managed.
    /// </summary>
    public interface IManageState
    {
        string ReferenceId { get; set; }
    }
}
