/*
 * Translates legacy quantity format strings into one wider grouping pattern, keeping the same
 * count of optional decimal digits.
 */
namespace Client.UI.BackwardCompatibility
{
    public static class QuantityFormatBackwardCompatibility
    {
        /// <summary>
        /// The names "n0" to "n6" and the older "###,##0" patterns both map to "###,###,###0" plus
        /// that many '#' decimals. For example, "n2" and "###,##0.##" both give "###,###,###0.##".
        /// Because the decimals are '#', trailing zeros are dropped, so 1.50 formats as "1.5".
        /// </summary>
        public static string FormatBackwardCompatibility(string QuantityFormat)
        {
            string returnString = string.Empty;

            switch (QuantityFormat)
            {
                // An empty format maps to the zero-decimal pattern. A null input matches no case
                // and falls to the default, so null comes back.
                case "":
                    returnString = "###,###,###0";
                    break;
                case "n0":
                    returnString = "###,###,###0";
                    break;
                case "n1":
                    returnString = "###,###,###0.#"; 
                    break;
                case "n2":
                    returnString = "###,###,###0.##";
                    break;
                case "n3":
                    returnString = "###,###,###0.###"; 
                    break;
                case "n4":
                    returnString = "###,###,###0.####"; 
                    break;
                case "n5":
                    returnString = "###,###,###0.#####";
                    break;
                case "n6":
                    returnString = "###,###,###0.######"; 
                    break;
                case "###,##0":
                    returnString = "###,###,###0";
                    break;
                case "###,##0.#":
                    returnString = "###,###,###0.#";
                    break;
                case "###,##0.##":
                    returnString = "###,###,###0.##";
                    break;
                case "###,##0.###":
                    returnString = "###,###,###0.###";
                    break;
                case "###,##0.####":
                    returnString = "###,###,###0.####";
                    break;
                case "###,##0.#####":
                    returnString = "###,###,###0.#####";
                    break;
                case "###,##0.######":
                    returnString = "###,###,###0.######";
                    break;
                // Any string not listed, including patterns already in the new form, is returned
                // as is, so applying the method twice gives the same result as once.
                default:
                    returnString = QuantityFormat;
                    break;
            }
            return returnString;
        }
    }
}
