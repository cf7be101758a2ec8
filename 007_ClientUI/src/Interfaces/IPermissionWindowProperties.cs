namespace Client.UI.Interfaces
{
    /// <summary>
    /// Window permissions read by name from the trader's package.
    /// </summary>
    public interface IPermissionWindowProperties
    {
        bool IsOrderCreationAllowed { get; }
        bool IsLocateAllowed { get; }
        bool IsFractionalOrdersAllowed { get; }
    }
}
