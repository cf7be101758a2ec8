namespace Client.UI.Data
{
    /// <summary>
    /// How one query type is asked of its provider: the SQL-like parts, the predicate, and
    /// whether the trader's accounts and the pagination expression are added.
    /// </summary>
    public class QueryData
    {
        public string Columns { get; set; } = "";
        public string Provider { get; set; } = "";
        public string Cache { get; set; } = "";
        public string Table { get; set; } = "";
        public string Condition { get; set; } = "";
        public string Predicate { get; set; } = "";
        public bool ApplyAccountsConstraints { get; set; }
        public bool ApplyExpression { get; set; }
    }
}
