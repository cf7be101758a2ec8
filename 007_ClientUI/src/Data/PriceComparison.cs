namespace Client.UI.Data
{
    /// <summary>
    /// Result of comparing two prices: equal, lower or higher; Equal is zero.
    /// </summary>
    public enum PriceComparison
    {
        Equal = 0,
        Lower = 1,
        Higher = 2
    }
}
