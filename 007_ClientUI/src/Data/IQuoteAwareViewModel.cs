namespace Client.UI.Data
{
    /// <summary>
    /// Exposes the L1Quote that a view model shows, read-only.
    /// </summary>
    public interface IQuoteAwareViewModel
    {
        L1Quote QuoteInfo { get; }
    }
}
