/*
 * Renames shortcut action captions saved under older wording to the current wording and leaves any
 * other text unchanged.
 */
namespace Client.UI.BackwardCompatibility
{
    public static class ShortcutTextBackwardCompatibility
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "open orders window" or a caption with extra
        /// spaces is not renamed. Window captions gain "Equity" or "Option", for example "Open
        /// Orders Window" becomes "Open Equity Orders Window".
        /// </summary>
        public static string TextBackwardCompatibility(string TextFormat)
        {
            string returnString = string.Empty;

            switch (TextFormat)
            {
                case "Open Orders Window":
                    returnString = "Open Equity Orders Window";
                    break;
                case "Open Orders Option Trade Window":
                    returnString = "Open Option Orders Window";
                    break;
                case "Open Positions Window":
                    returnString = "Open Equity Positions Window";
                    break;
                case "Open Order Ticket Window":
                    returnString = "Open Equity Ticket Window";
                    break;
                // The cancel captions gain "All" and a plural, for example "Cancel Buy Order"
                // becomes "Cancel All Buy Orders".
                case "Cancel All Order":
                    returnString = "Cancel All Orders";
                    break;
                case "Cancel Buy Order":
                    returnString = "Cancel All Buy Orders";
                    break;
                case "Cancel Sell Order":
                    returnString = "Cancel All Sell Orders";
                    break;
                case "Cancel Short Order":
                    returnString = "Cancel All Short Orders";
                    break;
                case "Open Options Market Watch Window":
                    returnString = "Open Option Chain Window";
                    break;

                // Unmatched text, including current captions and null, is returned as is; since no
                // output equals an input, a renamed caption is never renamed again.
                default:
                    returnString = TextFormat;
                    break;
            }
            return returnString;
        }
    }
}
