namespace Client.UI.Data
{
    /// <summary>
    /// Values of SymbolData.DataSource; None marks a subscription that no market-data source feeds.
    /// </summary>
    public static class DataSourceType
    {
        public const int None = 0;
    }
}
