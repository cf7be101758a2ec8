/*
 * Builds archive query filters as nested plain lists. ArchiveDataFilter holds one field, operator
 * and value condition, and names the known fields as constants. ArchiveFilterSet turns each
 * condition into an array and joins entries with "and" or "or" strings. AddSet nests a child set
 * for grouping.
 */
using System.Collections.Generic;

namespace Client.Providers.Utilities
{
    public record ArchiveDataFilter
    {
        public string Field { get; set; }
        public string Value { get; set; }
        public string ValueOperator { get; set; } = "=";

        public const string TransactTime = "transactTime";
        public const string Symbol = "symbol";
        public const string Account = "account";
        public const string Side = "side";
        public const string OrderType = "ordType";
        public const string StatusDesc = "statusDesc";
        public const string Destinations = "destination";
        public const string IsComplexTrade = "isComplexTrade";
        public const string IsOptionTrade = "isOptionTrade";
        public const string BoothId = "boothID";
        public const string ClientId = "clientID";
        public const string QOrderId = "qOrderID";
        public const string Time = "time";

        public ArchiveDataFilter()
        {
        }

        public ArchiveDataFilter(string field, string value, string valueOperator = "=")
        {
            Field = field;
            Value = value;
            ValueOperator = valueOperator;
        }
    }

    public class ArchiveFilterSet : List<object>
    {
        private const string AndOperator = "and";
        private const string OrOperator = "or";

        public ArchiveFilterSet AddFilter(ArchiveDataFilter filter)
        {
            // Each condition is stored as a field, operator, value array, so new
            // ArchiveDataFilter(Symbol, "ABC") adds ["symbol", "=", "ABC"].
            Add(new object[] {filter.Field, filter.ValueOperator, filter.Value});
            return this;
        }

        public ArchiveFilterSet And()
        {
            // A connector is added only after an existing entry, so a leading And() on an empty
            // set does nothing. Repeated calls still add repeated connectors.
            if (Count > 0) Add(AndOperator);
            return this;
        }
        public ArchiveFilterSet Or()
        {
            if (Count > 0) Add(OrOperator);
            return this;
        }

        public ArchiveFilterSet AddSet()
        {
            // Returns the child, not this, so chained calls after AddSet fill the nested group.
            // Keep the parent reference to continue outside it.
            var set = new ArchiveFilterSet();
            Add(set);
            return set;
        }
    }
}
