namespace Client.UI.Data
{
    /// <summary>
    /// Tab grouping mode: default, by months or by expiry; None is zero.
    /// </summary>
    public enum TabType
    {
        None = 0,
        Default = 1,
        GroupByMonths = 2,
        GroupByExpiry = 3,
    }
}
