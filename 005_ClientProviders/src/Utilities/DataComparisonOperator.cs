/*
 * String symbols for six comparison operators: equality, inequality and the four ordered
 * comparisons.
 */
namespace Client.Providers.Utilities
{
    public static class DataComparisonOperator
    {
        public const string Equals = "=";
        public const string NotEquals = "!=";
        public const string LessThan = "<";
        public const string LessThanOrEqual = "<=";
        public const string GreaterThan = ">";
        public const string GreaterThanOrEqual = ">=";
    }
}
