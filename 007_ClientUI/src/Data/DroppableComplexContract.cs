/*
 * Serializable data holder for one contract leg, carrying side and open/close text, option and
 * equity symbols, ratio, quantity, price, expiry, strike, put/call and an equity-leg flag. No
 * member checks its value, and IsContractAvailable alone has a default, true.
 */
using System;

namespace Client.UI.Data
{
    [Serializable]
    public class DroppableComplexContract
    {
        public string Side { get; set; }
        public string OpenClose { get; set; }
        public string SideOpenClose { get; set; }
    
        public string OptionSymbol { get; set; }
        public string EquityDestination { get; set; }
        public string OSISymbol { get; set; }
        public int Ratio { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public string OptionDesc { get; set; }
        public string Symbol { get; set; }
        public DateTime ExpiryDate { get; set; }
        public decimal StrikePrice { get; set; }
        public string PutOrCall { get; set; }
        public int DTCC { get; set; }
        public bool IsEquityLeg { get; set; }
        public bool IsContractAvailable { get; set; } = true;
    }
}
