namespace Client.UI.Data
{
    /// <summary>
    /// Layouts for the option chain: collapsible or tabbed expiries, optionally grouped by month.
    /// </summary>
    public enum OptionsChainViewType
    {
        CollapsibleExpiryView = 0,
        TabsExpiryView,
        TabsMonthsAndExpiryView,
        TabsMonthsAndCollapsibleExpiryView
    }
}
