using System;
using DevExpress.Mvvm;
using NLog;
using static System.Globalization.CultureInfo;

namespace Client.MktLibBO.BusinessObjects
{
    /// <summary>
    /// Class holds data information for PutSymbolData and CallSymbolData
    /// </summary>
    public class OptionSymbolData
    {
        /// <summary>
        /// OptionSymbolData MaturityMonthYear
        /// </summary>
        public string MaturityMonthYear { get; set; }

        /// <summary>
        /// OptionSymbolData MaturityDay
        /// </summary>
        public int MaturityDay { get; set; }

        /// <summary>
        /// OptionSymbolData StrikePrice
        /// </summary>
        public decimal StrikePrice { get; set; }

        /// <summary>
        /// OptionSymbolData OptionSymbol
        /// </summary>
        public string OptionSymbol { get; set; }

        /// <summary>
        /// OptionSymbolData Expiry
        /// </summary>
        public DateTime Expiry { get; private set; }

        /// <summary>
        /// OptionSymbolData Put (P) or Call (C) indicator
        /// </summary>
        public char PutOrCall { get; set; }

        /// <summary>
        /// OptionSymbolData Put (P) or Call (C) indicator, read only
        /// </summary>
        public char PutOrCallReadyOnly => PutOrCall;

        /// <summary>
        /// OptionSymbolData Side
        /// </summary>
        public string Side { get; set; }

        /// <summary>
        /// OptionSymbolData OSI Symbol
        /// </summary>
        public string OSISymbol { get; set; }

        /// <summary>
        /// OptionSymbolData active Symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// OptionSymbolData Side open or close
        /// </summary>
        public string SideOpenClose { get; set; }

        /// <summary>
        /// Layout of the 21 characters: a 6-character root padded with spaces, a 6-digit yymmdd
        /// expiry, a P or C flag, and an 8-digit strike with 3 implied decimals. Null or any other
        /// length is logged and returns null.
        /// </summary>
        public static OptionSymbolData FromString(string OSISymbol, string ActiveSymbol)
        {
            if (!string.IsNullOrEmpty(OSISymbol) && OSISymbol.Length == 21)
            {
                //This should be symbol
                var symbol = OSISymbol.Substring(0, 6);
                symbol = symbol.Trim();

                var expirydate = OSISymbol.Substring(6, 6);

                var yy = expirydate.Substring(0, 2);
                var month = expirydate.Substring(2, 2);
                var day = expirydate.Substring(4, 2);

                // short.Parse throws on non-digit year characters. ToFourDigitYear uses the
                // current culture calendar's two-digit year window, so "24" maps to 2024.
                var dtYear = CurrentCulture.Calendar.ToFourDigitYear(short.Parse(yy));

                DateTime Expiry;

                // Non-numeric month or day falls back to the current UTC date. An out-of-range
                // month or day, such as 13, still throws in the DateTime constructor.
                if (int.TryParse(month, out int monthResult) && int.TryParse(day, out int dayResult))
                {
                    Expiry = new DateTime(year: dtYear, month: monthResult, day: dayResult);
                }
                else
                {
                    Expiry = DateTime.UtcNow;
                }


                // The put/call flag is kept as it appears in the symbol. It is not validated or
                // upper-cased here.
                var Key = OSISymbol[12];

                // Example: "00192500" splits into "00192" and ".500", giving 192 + 0.5 = 192.5.
                var strikeprice = OSISymbol.Substring(13, 8);

                var s_strikeprice = strikeprice.Substring(0, 5);

                var s_dn_qaul = $".{strikeprice.Substring(5, 3)}";
                decimal strikepricedn;

                // A failed parse leaves 0, so a malformed strike does not throw. It adds 0 for
                // that part instead.
                decimal.TryParse(s_dn_qaul, out strikepricedn);

                decimal strikepricenum;

                decimal.TryParse(s_strikeprice, out strikepricenum);

                return new OptionSymbolData()
                {
                    MaturityMonthYear = Expiry.ToString("yyyy-MM"),
                    MaturityDay = Expiry.Day,
                    StrikePrice = strikepricenum + strikepricedn,
                    OptionSymbol = $"{symbol}",
                    Expiry = Expiry,
                    PutOrCall = Key,
                    OSISymbol = OSISymbol,
                    Symbol = ActiveSymbol
                };
            }
            else
            {
                _logger.Error("{Class} : {Method}, Invalid OSI Symbol provided OSI Symbol: {Symbol} ActiveSymbol: {ActiveSymbol}.", nameof(OptionChainData), nameof(FromString), OSISymbol, ActiveSymbol);
                return null;
            }
        }

        private static readonly ILogger _logger = LogManager.GetLogger("ClientMktLibBOLogger");
    }

    /// <summary>
    /// Class holds option chain data for OPRA options using BindableBase
    /// </summary>
    public class OptionChainData : BindableBase
    {
        private decimal _atTheMoney;
        private ExpiryCalendarInfo _expiryCalendarInfo;

        private OptionChainSide _OptionChainDataPutSide = OptionChainSide.NoSide;

        private OptionChainSide _OptionChainDataCallSide = OptionChainSide.NoSide;


        /// <summary>
        /// OptionChainData PutSymbolData
        /// </summary>
        public OptionSymbolData PutSymbolData { get; private set; }

        /// <summary>
        /// OptionChainData CallSymbolData
        /// </summary>
        public OptionSymbolData CallSymbolData { get; private set; }

        /// <summary>
        /// OptionChainData MaturityMonthYear
        /// </summary>
        public string MaturityMonthYear { get; private set; }

        /// <summary>
        /// OptionChainData MaturityDay
        /// </summary>
        public int MaturityDay { get; private set; }

        /// <summary>
        /// OptionChainData StrikePrice
        /// </summary>
        public decimal StrikePrice { get; set; }

        /// <summary>
        /// OptionChainData OptionSymbol
        /// </summary>
        public string OptionSymbol { get; private set; }

        /// <summary>
        /// OptionChainData OptionChainKey (Ex: $GOOGW741427S034500000)
        /// </summary>
        public string OptionChainKey { get; private set; }

        /// <summary>
        /// OptionChainData Expiry
        /// </summary>
        public DateTime Expiry { get; set; }

        /// <summary>
        /// OptionChainData AtTheMoney - at the Money decimal
        /// Use this to indicate if its highlighed
        /// </summary>

        public decimal AtTheMoney
        {
            get => _atTheMoney;
            set
            {
                if (_atTheMoney != value)
                {
                    SetValue(ref _atTheMoney, value);
                }
            }
        }

        /// <summary>
        /// OptionChainData IsATM - is at the Money
        /// Use this to indicate if its highlighed
        /// </summary>
        public bool IsATM { get; set; }

        /// <summary>
        /// No equality guard, so every assignment goes through SetValue even when the value is
        /// unchanged.
        /// </summary>
        public OptionChainSide OptionChainDataPutSide
        {
            get => _OptionChainDataPutSide;
            set
            {
                SetValue(ref _OptionChainDataPutSide, value);
            }
        }

        public OptionChainSide OptionChainDataCallSide
        {
            get => _OptionChainDataCallSide;
            set
            {
                SetValue(ref _OptionChainDataCallSide, value);
            }
        }

        /// <summary>
        /// OptionChainData SetOptionSymbolData
        /// </summary>
        /// <param name="OSISymbol">OSI Symbol (format $GOOG241220P00192500)</param>
        /// <param name="ActiveSymbol">ActiveSymbol Name</param>
        /// <exception cref="ArgumentException">Throws ArgumentException when attempting to add symbol with different TickerName</exception>
        public void SetOptionSymbolData(string OSISymbol, string ActiveSymbol)
        {
            string key = OptionChainKeyFromOSI(OSISymbol);
            // The first symbol that parses fixes the row's key, strike and expiry. Later symbols
            // only fill the put or call slot.
            if (!string.IsNullOrEmpty(OptionChainKey) && key != OptionChainKey)
            {
                throw new ArgumentException("Wrong Ticker symbol is added to option chain object");
            }
            OptionSymbolData newData = OptionSymbolData.FromString(OSISymbol, ActiveSymbol);
            if (newData != null && string.IsNullOrEmpty(OptionChainKey))
            {
                OptionChainKey = key;
                MaturityDay = newData.MaturityDay;
                StrikePrice = newData.StrikePrice;
                MaturityMonthYear = newData.MaturityMonthYear;
                OptionSymbol = newData.OptionSymbol;
                Expiry = newData.Expiry;
            }
            if (newData == null)
            {
                return;
            }
            // Any flag other than P or p, including C, goes to the call slot. A second symbol of
            // the same side replaces the earlier one.
            if (char.ToUpper(newData.PutOrCall) == 'P')
            {
                PutSymbolData = newData;
            }
            else
            {
                CallSymbolData = newData;
            }
        }


        /// <summary>
        /// Drops character 12, the put/call flag, so the put and the call of one strike share a
        /// key. Throws on null or on strings shorter than 13 characters.
        /// </summary>
        public static string OptionChainKeyFromOSI(string OSISymbol)
        {
            // remove PC sign to have an option chain
            return OSISymbol.Remove(12, 1);
        }

        public ExpiryCalendarInfo ExpiryCalendarInfo
        {
            get => _expiryCalendarInfo;
            set => SetProperty(ref _expiryCalendarInfo, value);
        }

        /// <summary>
        /// Shallow copy. Both OptionSymbolData legs and ExpiryCalendarInfo are shared with the
        /// original.
        /// </summary>
        public OptionChainData Clone()
        {
            return new OptionChainData
            {
                AtTheMoney = AtTheMoney,
                ExpiryCalendarInfo = this.ExpiryCalendarInfo,
                PutSymbolData = PutSymbolData,
                CallSymbolData = CallSymbolData,
                MaturityMonthYear = MaturityMonthYear,
                MaturityDay = MaturityDay,
                StrikePrice = StrikePrice,
                OptionSymbol = OptionSymbol,
                OptionChainKey = OptionChainKey,
                Expiry = Expiry,
                IsATM = IsATM,
                OptionChainDataPutSide = OptionChainDataPutSide,
                OptionChainDataCallSide = OptionChainDataCallSide
            };
        }
    }



    //
    // Summary:
    //     Defines OptionChain Side
    public enum OptionChainSide
    {
        //
        // Summary:
        //     User has not bought or soldthe option
        NoSide = 0,
        //
        // Summary:
        //     "User has bought the option
        ExistingBuy = 1,
        //
        // Summary:
        //     "User has Sold the option
        ExistingSold = 2,
        // Summary:
        //     Actively Buying the option
        OpenBuyTicket = 3,
        //
        // Summary:
        //     Actively Selling the option
        OpenSellTicket = 4,
        //
        // Summary:
        //     The option chain's marking of a complex-ticket leg: none, or the bid or ask side of
        //     the call or the put
        None = NoSide,
        CallBid = 5,
        CallAsk = 6,
        PutBid = 7,
        PutAsk = 8
    }
}
