namespace Client.UI.Data
{
    /// <summary>
    /// Order type codes as digit strings from "1" to "4", market through stop limit.
    /// </summary>
    public struct OrderTypes
    {
        public const string MKT = "1";
        public const string LMT = "2";
        public const string STP = "3";
        public const string STPLMT = "4";
    }
}
