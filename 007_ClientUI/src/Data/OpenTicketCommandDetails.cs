/*
 * Builds a ticket-opening detail object from a command's argument array. CreateFromCommandArgs
 * rejects empty input and sets IsModify from the command name. It then dispatches on the kind
 * string in Args[0] to one of eight private fill methods. Each fill method checks the argument
 * count and types, copies fields from the source object into the details, and returns whether it
 * succeeded. A failed fill makes the factory return null, so callers only ever get objects their
 * fill method accepted. The fill methods share no state; three of them read the fractional-order
 * permission from PackageManager to decide whether quantities are truncated.
 */
using System;
using System.Collections.Generic;
using Client.LibBO.Transactional;
using Client.UI.Managers;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.DataProviders;
using Client.LibBO.StaticData;
using System.Globalization;
using Client.UI.Settings;
using System.Text.RegularExpressions;

namespace Client.UI.Data
{
    /// <summary>
    /// Each fill method sets only the properties its source supplies. The rest keep their defaults:
    /// null for nullables and strings, false for bools, DateTime.MinValue for ExpiryDate, empty
    /// strings for PositionActionItem and SelectedPosition, and an empty ComplexLegs list.
    /// </summary>
    public class OpenTicketCommandDetails
    {
        #region public members
        /// <summary>
        /// Returns null for a null command, an empty argument array, an unrecognised kind, or a
        /// fill method that returns false. Because Args[0] is read with "as string", a non-string
        /// first argument becomes null and falls to the default case.
        /// </summary>
        public static OpenTicketCommandDetails CreateFromCommandArgs(CommandInfo commandInfo)
        {
            if (commandInfo == null)
                return null;

            if (commandInfo.Args.Length == 0)
                return null;

            OpenTicketCommandDetails commandDetails = new OpenTicketCommandDetails();

            // The prefix check is case-sensitive, so only names starting with "Modify" set true.
            // Every other name sets false, so IsModify is never null on a returned object.
            if (commandInfo.Command.StartsWith("Modify"))
                commandDetails.IsModify = true;
            else
                commandDetails.IsModify = false;

            bool isCommandSuccuessful = false;
            // A fill method may write some properties before returning false. Discarding the whole
            // object on failure keeps those partial values from reaching callers.
            switch (commandInfo.Args[0] as string)
            {
                case "Quote": isCommandSuccuessful = FromQuotes(commandInfo, commandDetails); break;
                case "Order": isCommandSuccuessful = FromOrder(commandInfo, commandDetails); break;
                case "Position": isCommandSuccuessful = FromPosition(commandInfo, commandDetails); break;
                case "PositionTicker": isCommandSuccuessful = FromPositionTicker(commandInfo, commandDetails); break;
                case "MktTicker": isCommandSuccuessful = FromMktTicker(commandInfo, commandDetails); break;
                case "Locate": isCommandSuccuessful = FromLocate(commandInfo, commandDetails); break;
                case "OptionsMarketData": isCommandSuccuessful = FromOptionsMarketData(commandInfo, commandDetails); break;
                case "GlobalShortcut": isCommandSuccuessful = FormGlobalShortcutKeys(commandInfo, commandDetails); break;
                default: isCommandSuccuessful = false; break;
            }

            if (isCommandSuccuessful)
                return commandDetails;

            return null;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Requires Args[1]; the type pattern decides which quantity is used. LocateDetails
        /// supplies CumQty and LocateSummary supplies EtbQty, while any other type, including null,
        /// fails.
        /// </summary>
        private static bool FromLocate(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            if (commandInfo.Args.Length >= 2)
            {
                switch (commandInfo.Args[1])
                {
                    case LocateDetails locateDetail:
                        commandDetails.Quantity = locateDetail.CumQty;
                        commandDetails.Symbol = locateDetail.Symbol;
                        commandDetails.Account = locateDetail.Account;
                        return true;
                    case LocateSummary locateDetail:
                        commandDetails.Quantity = locateDetail.EtbQty;
                        commandDetails.Symbol = locateDetail.Symbol;
                        commandDetails.Account = locateDetail.Account;
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Expects the action name in Args[1] and the position in Args[2]. The side code comes from
        /// the action combined with the position string. For example, "_Flatten" on a LONG position
        /// with CompleteExecQty 150 gives Side "2", CompleteQty 150, and the Bid as price.
        /// </summary>
        private static bool FromPosition(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            if (commandInfo.Args.Length >= 3)
            {
                if (commandInfo.Args[1] is string == false)
                    return false;

                string positionActionItem = (string)commandInfo.Args[1];

                if (commandInfo.Args[2] is PositionWithMKTDataObject == false)
                    return false;

                PositionWithMKTDataObject positionObject = (PositionWithMKTDataObject)commandInfo.Args[2];

                // The chained assignment stores the position string both in SelectedPosition and
                // in the local used by the switches below.
                string currentPositionString = commandDetails.SelectedPosition = positionObject.Position.PositionString;
                commandDetails.PositionActionItem = positionActionItem;

                // An unrecognised action, or a position string not listed for that action, leaves
                // Side null. The price lookup and ForceSide further down are then skipped.
                switch (positionActionItem)
                {
                    case "_Increase":
                        switch (currentPositionString)
                        {
                            case "LONG":
                                commandDetails.Side = '1'.ToString();
                                break;
                            case "SHORT":
                                commandDetails.Side = '5'.ToString();
                                break;
                            case "FLAT":
                                commandDetails.Side = '1'.ToString();
                                break;
                        }
                        break;
                    case "_Decrease":
                    case "_Flatten":
                        // Decrease and flatten need a non-zero executed quantity; a zero quantity
                        // rejects the command.
                        if (positionObject.Position.CompleteExecQty == 0)
                            return false;
                        // Only LONG and SHORT map to a side here; FLAT or any other string leaves
                        // Side null.
                        switch (currentPositionString)
                        {
                            case "LONG":
                                commandDetails.Side = '2'.ToString();
                                break;
                            case "SHORT":
                                commandDetails.Side = '1'.ToString();
                                break;
                        }
                        if (positionActionItem == "_Flatten")
                        {
                            // A fractional quantity such as 12.5 differs from its floor 12, so it
                            // is rejected unless fractional orders are permitted for TicketWindow.
                            // A whole value such as 12 always passes.
                            if ((positionObject.Position.CompleteExecQty != Decimal.Floor(positionObject.Position.CompleteExecQty))
                                && !PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed"))
                                return false;
                            // The absolute value means a quantity stored as either 150 or -150
                            // yields a CompleteQty of 150.
                            commandDetails.CompleteQty = Math.Abs(positionObject.Position.CompleteExecQty);
                        }
                        break;
                }

                if (positionObject.Position.IsOptionTrade)
                {
                    commandDetails.IsOptionTrade = true;
                    commandDetails.PutOrCall = positionObject.Position.PutOrCall.ToString();
                    commandDetails.Symbol = positionObject.Position.Symbol;
                    commandDetails.StrikePrice = positionObject.Position.StrikePrice;

                    // Stripping dashes turns a year-dash-month value into six digits. The first
                    // four digits give the year and the next two give the month, with MaturityDay
                    // as the day.
                    string strMaturyMonthYear = Regex.Replace(positionObject.Position.MaturityMonthYear, "-", string.Empty);
                    // An empty maturity string or a MaturityDay of zero falls back to today's date
                    // instead of building a date.
                    commandDetails.ExpiryDate = (!string.IsNullOrWhiteSpace(strMaturyMonthYear) && positionObject.Position.MaturityDay > 0) ?
                        new DateTime(Convert.ToInt32(strMaturyMonthYear.Substring(0, 4)), Convert.ToInt32(strMaturyMonthYear.Substring(4, 2)), positionObject.Position.MaturityDay)
                        : DateTime.Today;
                    commandDetails.SourceType = WindowSourceType.OptionPosition;
                    commandDetails.MaturityMonthYear = positionObject.Position.MaturityMonthYear;
                    commandDetails.MaturityDay = positionObject.Position.MaturityDay;
                }

                if (!string.IsNullOrEmpty(commandDetails.Side))
                {
                    // Side code '1' takes the Ask and every other code takes the Bid. Price stays
                    // null when there is no L1 data.
                    commandDetails.Price = commandDetails.Side[0] == '1' ? positionObject.L1Data?.Ask : positionObject.L1Data?.Bid;
                    commandDetails.ForceSide = true;
                }

                // Symbol and Account are set for every position, so the option branch's earlier
                // Symbol assignment is overwritten with the same value.
                commandDetails.Symbol = positionObject.Position.Symbol;
                commandDetails.Account = positionObject.Position.Account;

                // Keeps the original position argument so whatever uses these details can reach
                // the full position object.
                commandDetails.UnderlyingObject = commandInfo.Args[2];

                if (!string.IsNullOrWhiteSpace(commandDetails.Side))
                {
                    // The DVP sell button is flagged only for side code '5' on an account that
                    // UIHelper reports as DVP, and only after a side was forced above.
                    if ((commandDetails.ForceSide != null) && UIHelper.IsDVPAccount(commandDetails.Account) && commandDetails.Side[0] == '5' && (bool)commandDetails.ForceSide == true)
                        commandDetails.ShowSellButtonForDVP = true;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the order-entry data attached to a hotkey gesture along with the gesture's Mode.
        /// </summary>
        private static bool FormGlobalShortcutKeys(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            // A hotkey command needs a HotKeyGesture in Args[1]; otherwise the command fails.
            if (commandInfo.Args.Length >= 2 && commandInfo.Args[1] is HotKeyGesture keyCombination)
            {
                commandDetails.Account = keyCombination.OEData.Account;
                commandDetails.Destination = keyCombination.OEData.Destination;
                commandDetails.OrderType = keyCombination.OEData.OrdType;
                commandDetails.Price = (double?)keyCombination.OEData.Price;
                // Without the fractional permission, the int cast truncates toward zero, so 12.7
                // becomes 12 and -12.7 becomes -12.
                commandDetails.CompleteQty = PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed")
                    ? keyCombination.OEData.CompleteQty
                    : (int)keyCombination.OEData.CompleteQty;
                commandDetails.Side = keyCombination.OEData.Side;
                commandDetails.StopPx = (double?)keyCombination.OEData.StopPx;
                commandDetails.Symbol = keyCombination.OEData.Symbol;
                commandDetails.TimeInForce = keyCombination.OEData.TimeInForce;
                commandDetails.Mode = keyCombination.Mode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs a PositionWithMKTData in Args[1]. The quantity sign is flipped for position
        /// strings beginning with "S", so CompleteExecQty 200 on such a position gives CompleteQty
        /// -200, and 200 on any other gives 200.
        /// </summary>
        private static bool FromPositionTicker(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            if (commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[1] is PositionWithMKTData == false)
                    return false;

                PositionWithMKTData position = (PositionWithMKTData)commandInfo.Args[1];

                commandDetails.Symbol = position.Position.Symbol;
                commandDetails.Account = position.Position.Account;
                if (position.Position.PositionString.StartsWith("S"))
                    commandDetails.CompleteQty = position.Position.CompleteExecQty * -1;
                else
                    commandDetails.CompleteQty = position.Position.CompleteExecQty;
                // The price stays null when there is no L1 data, as in FromPosition.
                commandDetails.Price = position.L1Data?.DisplayLast;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Args[1] must be a string or null, because the direct cast throws for any other type.
        /// </summary>
        private static bool FromMktTicker(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            if (commandInfo.Args.Length >= 2)
            {
                commandDetails.Symbol = (string)commandInfo.Args[1];
                // An absent or null Args[2] yields 0.0. A present Args[2] must be a boxed double,
                // since unboxing a boxed int or decimal to double throws.
                commandDetails.Price = (double)((commandInfo.Args.Length > 2 ? commandInfo.Args[2] : null) ?? 0.0);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs an L1Quote in Args[1] with a non-empty symbol and a side string in Args[2]. Price
        /// and Quantity come from whichever quote column the side string names.
        /// </summary>
        private static bool FromQuotes(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            if (commandInfo.Args.Length >= 3)
            {
                if (commandInfo.Args[1] is L1Quote == false)
                    return false;

                L1Quote quote = (L1Quote)commandInfo.Args[1];

                if (commandInfo.Args[2] is string == false)
                    return false;

                string side = (string)commandInfo.Args[2];

                if (String.IsNullOrEmpty(quote.Symbol))
                    return false;

                // The prefix match ignores case, so "bid", "BidSize" and "BID" all take the bid
                // column. A side string naming neither bid nor ask takes the last trade.
                if (side.StartsWith("Bid", StringComparison.OrdinalIgnoreCase)) {
                    commandDetails.Price = quote.Quote.Bid;
                    commandDetails.Quantity = quote.Quote.BidQuantity;
                }
                else if (side.StartsWith("Ask", StringComparison.OrdinalIgnoreCase)) {
                    commandDetails.Price = quote.Quote.Ask;
                    commandDetails.Quantity = quote.Quote.AskQuantity;
                }
                else {
                    commandDetails.Price = quote.Quote.DisplayLast;
                    commandDetails.Quantity = quote.Quote.DisplayLastQuantity;
                }
                commandDetails.UnderlyingObject = quote;
                commandDetails.Symbol = quote.Symbol;
                // ForceSide is set false and Side is not set here, leaving the side unforced for
                // quote-originated tickets.
                commandDetails.ForceSide = false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies nearly every order field so a ticket can be prefilled from an existing order.
        /// Option expiry or complex legs are then added depending on the trade type.
        /// </summary>
        private static bool FromOrder(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {
            if (commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[1] is Order == false)
                    return false;

                Order order = (Order)commandInfo.Args[1];

                commandDetails.Account = order.Account;
                commandDetails.OpenClose = (char)order.OpenClose;
                commandDetails.CommType = order.CommType;
                commandDetails.Destination = order.Destination;
                commandDetails.OrderID = order.QOrderID;
                commandDetails.OrderType = order.OrdType;
                commandDetails.Price = order.Price;
                commandDetails.StrikePrice = (decimal)order.StrikePrice;
                commandDetails.CustomerOrFirm = order.CustomerOrFirm.ToString();
                commandDetails.CoveredOrUncovered = order.CoveredOrUncovered.ToString();
                commandDetails.Selvatro = order.Selvatro;
                commandDetails.PutOrCall = order.PutOrCall.ToString();
                commandDetails.ExecBroker = order.ExecBroker;
                commandDetails.Quantity = order.OrderQty;
                // Same truncation rule as the hotkey path: without the fractional permission, a
                // CompleteQty of 7.9 becomes 7.
                commandDetails.CompleteQty = PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed")
                    ? order.CompleteQty
                    : (int)order.CompleteQty;
                commandDetails.Side = order.Side;
                commandDetails.StopPx = (double)order.StopPx;
                commandDetails.Symbol = order.Symbol;
                commandDetails.StatusDesc = order.StatusDesc;
                commandDetails.ExpireTime = order.ExpireTime;
                commandDetails.TimeInForce = order.TimeInForce;
                commandDetails.Text = order.Text;
                commandDetails.MaxFloor = order.MaxFloor;
                commandDetails.MaturityMonthYear = order.MaturityMonthYear;
                commandDetails.MaturityDay = order.MaturityDay;
                commandDetails.IsOptionTrade = order.IsOptionTrade;
                commandDetails.IsComplexTrade = order.IsComplexTrade;

                // Orders marked IsEvenComplex override the copied Side and OrderType with the
                // fixed codes "5" and "1".
                if (order.IsEvenComplex)
                {
                    commandDetails.Side = "5";
                    commandDetails.OrderType = "1";
                }

                if (order.IsOptionTrade && !order.IsComplexTrade)
                {
                    commandDetails.Text = order.Text;
                    // Parsing "yyyy-MM" gives the first day of the month, and AddDays(MaturityDay
                    // - 1) moves to the maturity day. For example, MaturityDay 17 adds 16 days to
                    // land on the 17th. If parsing fails or the day is zero, ExpiryDate keeps its
                    // default.
                    if (!string.IsNullOrEmpty(order.MaturityMonthYearDesc) && order.MaturityDay != 0 && DateTime.TryParseExact(order.MaturityMonthYearDesc, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiryDate))
                        commandDetails.ExpiryDate = expiryDate.AddDays(order.MaturityDay - 1);
                }
                else if (order.IsComplexTrade && order.ComplexLegs != null)
                    foreach (ComplexLeg complexLegObject in order.ComplexLegs)
                    {
                        ComplexLegData complexLegData = new ComplexLegData();
                        complexLegData.LoadFromObject(complexLegObject);
                        commandDetails.ComplexLegs.Add(complexLegData);
                    }

                commandDetails.UnderlyingObject = order;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs an OptionMktData in Args[1]. An optional Args[2] must be a string when present,
        /// otherwise the command fails.
        /// </summary>
        private static bool FromOptionsMarketData(CommandInfo commandInfo, OpenTicketCommandDetails commandDetails)
        {

            if (commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[1] is OptionMktData == false)
                    return false;
                OptionMktData optionMarketData = (OptionMktData)commandInfo.Args[1];
                if (commandInfo.Args.Length >= 3)
                {
                    if (commandInfo.Args[2] is string == false)
                        return false;
                    string putOrCall = (string)commandInfo.Args[2];
                    if (!string.IsNullOrEmpty(putOrCall))
                        commandDetails.PutOrCall = putOrCall[0] == 'P' ? 48.ToString() : 49.ToString();
                }

                commandDetails.Symbol = optionMarketData.OptionChainData.OptionSymbol;
                commandDetails.MaturityMonthYear = optionMarketData.OptionChainData.MaturityMonthYear;
                commandDetails.MaturityDay = optionMarketData.OptionChainData.MaturityDay;
                commandDetails.StrikePrice = optionMarketData.OptionChainData.StrikePrice;
                // Expiry is taken directly from the option chain data instead of being rebuilt
                // from MaturityMonthYear and MaturityDay as in the position and order paths.
                commandDetails.ExpiryDate = optionMarketData.OptionChainData.Expiry;
                commandDetails.UnderlyingObject = optionMarketData;
                commandDetails.SourceType = WindowSourceType.OptionsMarketWatch;
                return true;
            }
            return false;
        }
        #endregion

        #region public properties

        public bool? IsModify { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// Quantity is set from locates, quotes and orders, while CompleteQty is set by position
        /// flatten, position ticker, hotkey and order. A source may fill one, both or neither.
        /// </summary>
        public long? Quantity { get; set; }
        public decimal? CompleteQty { get; set; }
        public double? Price { get; set; }
        public decimal? StrikePrice { get; set; }
        public string Selvatro { get; set; }
        public string Destination { get; set; }
        /// <summary>
        /// PositionActionItem and SelectedPosition start empty rather than null, and only
        /// FromPosition changes them.
        /// </summary>
        public string PositionActionItem { get; set; } = string.Empty;
        public string SelectedPosition { get; set; } = string.Empty;
        public string Side { get; set; }
        public string Account { get; set; }
        public char OpenClose { get; set; }
        public string CommType { get; set; }
        public string OrderType { get; set; }
        public double? StopPx { get; set; }
        public string CustomerOrFirm { get; set; }
        public string CoveredOrUncovered { get; set; }
        public string PutOrCall { get; set; }
        public string ExecBroker { get; set; }
        public string TimeInForce { get; set; }
        public long? OrderID { get; set; }
        /// <summary>
        /// Holds the source object that was passed in: the L1Quote, Order or OptionMktData, or the
        /// position argument. It stays null for locates, tickers and hotkeys.
        /// </summary>
        public object UnderlyingObject { get; set; }
        /// <summary>
        /// True only when FromPosition chose a side, false from FromQuotes, and null for every
        /// other source.
        /// </summary>
        public bool? ForceSide { get; set; }
        public string Text { get; set; }
        public string StatusDesc { get; set; }
        public long? MaxFloor { get; set; }
        public string MaturityMonthYear { get; set; }
        public int? MaturityDay { get; set; }
        /// <summary>
        /// Non-nullable, so sources that never set it leave DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        public bool IsOptionTrade { get; set; }
        public bool IsComplexTrade { get; set; }
        public DateTime? ExpireTime { get; set; }
        public string Mode { get; set; }
        /// <summary>
        /// Set only for option positions and options market data; every other source leaves the
        /// enum's default value.
        /// </summary>
        public WindowSourceType SourceType { get; set; }
        /// <summary>
        /// Initialised here so FromOrder can append legs without creating the list first.
        /// </summary>
        public List<ComplexLegData> ComplexLegs { get; set; } = new List<ComplexLegData>();
        public bool ShowSellButtonForDVP { get; set; }
        #endregion
    }
}
