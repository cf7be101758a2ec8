using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Client.MktLibBO
{
    public static class MktLibBoHelper
    {
        /// <summary>
        /// Returns display text for a short sale restriction code, but only for the permission IDs
        /// listed below. A null, empty or unknown code, or any other permission, returns an empty
        /// string.
        /// </summary>
        public static string ShortSalePriceRestrictedStatus(long? permissionID, string ssr)
        {
            if (ssr == null)
                return (string.Empty);

            if (permissionID != null)
            {
                switch (permissionID)
                {
                    case 1: //NQBX
                    case 58: //NQNX
                    case 323: //BATS
                        // Each exchange group has its own code table, and the same code can mean
                        // different things. For example, "0x31" is worded differently for the Cboe
                        // and Nasdaq groups.
                        if (ssr != string.Empty && ShortSalePriceRestricted_Status_NasdaqTotalView_Utp.ContainsKey(ssr))
                            return ShortSalePriceRestricted_Status_NasdaqTotalView_Utp[ssr];
                        return (string.Empty);
                    case 70: //EDGA
                    case 87: //EDGX
                    case 287:
                    case 448: //EUQA
                        if (ssr != string.Empty && ShortSalePriceRestricted_Status_CboeTX_CboeEdga_CboeEdgx_CboeEquitiesOne.ContainsKey(ssr))
                            return ShortSalePriceRestricted_Status_CboeTX_CboeEdga_CboeEdgx_CboeEquitiesOne[ssr];
                        return (string.Empty);
                    case 5:  //Nyse
                    case 7:  //Amex
                    case 8:  //Arca
                        if (ssr != string.Empty && ShortSalePriceRestricted_Status_Cta.ContainsKey(ssr))
                            return ShortSalePriceRestricted_Status_Cta[ssr];
                        return (string.Empty);
                }
            }

            return (string.Empty);
        }

        /// <summary>
        /// Converts an OTC tier letter to a short display tier. This only happens for the listed
        /// permission IDs; everything else returns an empty string.
        /// </summary>
        public static string OTCMarketTierDisplay(long? permissionID, string tier)
        {
            if (tier == null)
                return (string.Empty);

            if (permissionID != null)
            {
                switch (permissionID)
                {
                    case 81: //OTCX
                    case 64: //OTC
                    case 832: //OTCP
                    case 833: //NQPX
                        if (tier != string.Empty && OTCMarketTier_Display_Option2.ContainsKey(tier))
                            return OTCMarketTier_Display_Option2[tier];
                        return (string.Empty);
                }
            }

            return (string.Empty);
        }

        public static string GetOSIFromOptionsFields(string OptionSymbol, decimal StrikePrice, string MaturityMonthYear, int MaturityDay, int PutOrCall)//Option Symbology Initiative, putcall should be 0 or 1
        {
            string osi = string.Empty;

            //##### 1. SYMBOL #####
            //This must be any combination of 1-6 alpha characters left justified with no spaces
            //Example:  AAPL = 4 alpha chars

            //##### 2. EXPIRY YEAR #####
            //This must be a valid full year (YY)
            //Example: '14 = 2014

            //##### 3. EXPIRY MONTH #####
            //This must be any valid month (MM), from JAN to DEC
            //Example: 02 = February

            //##### 4. EXPIRY DAY #####
            //This must be any valid day (DD), from 01 to 31 depending on the expiry month
            //Example: 21

            //##### 5. EXPIRY YEAR #####
            //This must be a valid full year (YY)
            //Example: '14 = 2014

            //##### 6. PUT/CALL #####
            //This should either be a P for a Put or a C for a Call.  See supporting document for upto 4  point decimal prices to acommodat for Mini Options
            //Example: Put = P

            //##### 7. STIKE PRICE DOLLARS #####
            //This must be any 5 numeric characters representing the dollar strike price.  Prefix zero’s for strike with less than 5 digits

            //##### 8. STIKE PRICE CENTS #####
            //This must be any 3 numeric characters representing the cent decimal strike price.  Suffix zero’s for strike with less than 3 digits

            //Example transforming AAPL Feb 21 2014 90.00 Put to OSI format

            //##### 1. SYMBOL #####
            //This must be any combination of 1-6 alpha characters left justified with no spaces
            //4 chars + 2 trailing spaces = AAPL

            if (MaturityMonthYear.Contains("-"))
            {
                // Dates arrive as "YYYY-MM" or "YYYYMM"; removing the dash leaves the six-digit
                // "YYYYMM" form that the year/month substring below relies on.
                MaturityMonthYear = MaturityMonthYear.Replace("-", "");
            }

            // An OSI symbol is 21 characters: 6 for the root, 6 for the expiry date, 1 for the
            // put/call flag and 8 for the strike.
            StringBuilder sb = new StringBuilder(21);

            int optionSymbolLen = OptionSymbol.Length;
            if (optionSymbolLen <= 6)
                sb.Append(string.Format("{0}{1}", OptionSymbol, new String(' ', 6 - optionSymbolLen)));

            //##### 2. EXPIRY YEAR AND MONTH #####
            sb.Append(MaturityMonthYear.Substring(2, 4));

            //##### 3. EXPIRY DAY #####
            //Pad left with zeroes to ensure 2 digits in length
            String day = MaturityDay.ToString();
            // Zero-pads the day to two digits, so 7 becomes "07". A day of three or more digits
            // would make the padding count negative and throw.
            sb.Append(string.Format("{0}{1}", new String('0', 2 - day.Length), day));

            //##### 4. PUT/CALL #####
            sb.Append(GetPutOrCall(PutOrCall)[0]);

            //##### 5. STRIKE PRICE #####
            string StrikePriceStr = StrikePrice.ToString(CultureInfo.InvariantCulture);
            string StrikePriceDollarsStr = string.Empty;
            string StrikePriceCentsStr = string.Empty;
            // Splits the invariant decimal text at the point: 90.5 gives dollars "90" and cents
            // "5", and 1.25 gives "1" and "25".
            if (StrikePriceStr.Contains('.'))
            {
                string[] s1 = StrikePriceStr.Split('.');
                StrikePriceDollarsStr = s1[0];
                StrikePriceCentsStr = s1[1].TrimEnd('0');
            }
            else
            {
                StrikePriceDollarsStr = StrikePriceStr;
            }


            // Dollars are left-padded to five digits, so "90" becomes "00090". With more than five
            // digits nothing is appended and the length check fails.
            if (StrikePriceDollarsStr.Length <= 5)
            {
                sb.Append(string.Format("{0}{1}", new String('0', 5 - StrikePriceDollarsStr.Length), StrikePriceDollarsStr));
            }
            // The fraction is right-padded to three digits, which makes it thousandths rather than
            // cents: "5" becomes "500" and 90.5 encodes as "00090500". More than three fractional
            // digits skips this append.
            if (StrikePriceCentsStr.Length <= 3)
            {
                sb.Append(string.Format("{0}{1}", StrikePriceCentsStr, new String('0', 3 - StrikePriceCentsStr.Length)));
            }

            // The result is returned only when every part had its exact width; otherwise the
            // method returns an empty string instead of a malformed symbol.
            if (sb.Length == 21)
            {
                osi = sb.ToString();
            }

            return osi;
        }

        /// <summary>
        /// Maps 'P' to 48 and 'C' to 49, the character codes of '0' and '1'. These pair with the
        /// integer overload below, which treats both 0/48 and 1/49 as put/call.
        /// </summary>
        public static int GetPutOrCall(char putcall)
        {
            if (putcall == 'P')
            {
                return 48;
            }

            if (putcall == 'C')
            {
                return 49;
            }
            return 0;
        }

        /// <summary>
        /// Both the raw flags 0/1 and the character codes 48/49 are accepted. The OSI builder uses
        /// only the first letter of the result, so an unknown value produces 'N'.
        /// </summary>
        public static string GetPutOrCall(int putcall)
        {
            if (putcall == 48 || putcall == 0)
            {
                return "PUT";
            }
            if (putcall == 49 || putcall == 1)
            {
                return "CALL";
            }
            return "NULL_PUT_CALL";
        }

        #region ExchangeCboe
        private static readonly Dictionary<string, string> ShortSalePriceRestricted_Status_CboeTX_CboeEdga_CboeEdgx_CboeEquitiesOne = new Dictionary<string, string>
        {
            { "0x31", "Reg SHO Price Test Restriction In Effect" },
        };
        #endregion

        #region ExchangeCtaNYSEAMEXCTS
        private static readonly Dictionary<string, string> ShortSalePriceRestricted_Status_Cta = new Dictionary<string, string>
        {
            { "0x41", "Short Sale Restriction Activated" },
            { "0x43", "Short Sale Restriction Continued" },
            { "0x45", "Short Sale Restriction In Effect" },
        };
        #endregion

        #region ExchangeNasdaqTotalViewUTPExt
        private static readonly Dictionary<string, string> ShortSalePriceRestricted_Status_NasdaqTotalView_Utp = new Dictionary<string, string>
        {
            { "0x31", "Reg SHO Short Sale Price Test Restriction In Effect Due To An Intra-Day Price Drop In Security" },
            { "0x32", "Reg SHO Short Sale Price Test Restriction Remains In Effect" },
        };
        #endregion

        #region OTCMarketTier
        private static readonly Dictionary<string, string> OTCMarketTier_Display_Option2 = new Dictionary<string, string>
        {
            { "P", "QX" },//OTCBB
            { "Q", "QX" },//OTCBB
            { "I", "QX" },//OTCBB Pink_Current_Information
            { "J", "QX" },//OTCBB
            { "D", "QB" },//OTCBB
            { "B", "BB" },//OTCBB
            { "C", "PK" },//Pink_No_Information
            { "L", "PK" },//Pink_Limited_Information
            { "N", "PK" },//Pink_No_Information
            { "G", "GM" },//NQ_Global_Market
            { "H", "EM" },//NQ_Capital_Market_Expected 
        };
        #endregion
    }
}
