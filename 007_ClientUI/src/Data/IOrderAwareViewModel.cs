namespace Client.UI.Data
{
    /// <summary>
    /// Exposes the order message that a view model binds to, read-only.
    /// </summary>
    public interface IOrderAwareViewModel
    {
        BindableOEMessage OrderInfo { get; }
    }
}
