namespace Client.UI.Interfaces
{
    /// <summary>
    /// Creates a view object for the given window key.
    /// </summary>
    public interface IViewManager
    {
        object GenerateView(string windowKey);
    }
}
