/*
 * Shared static helpers for the order-entry UI: field validation, confirmation text, server reply
 * parsing, position lookup and filter strings. The dictionary-filling validators walk a
 * PropertyDescriptorCollection over a view-model object, append each failed rule's message to one
 * string, and copy every property value into the caller's dictionary, so one pass both checks and
 * fills the outgoing order. Permission checks read the StaticData.Instance lookup collections
 * (sides, accounts, order types, TIFs, destinations), and the summary builders use the same
 * collections to turn codes into display names. Position lookups share the static
 * PositionParameter: GetPositionDataProvider sets it, and UnsubscribePosition later uses it to
 * cancel the query. Parsing, formatting and the small side and put/call predicates keep no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DynamicData;
using DynamicData.Kernel;
using DevExpress.Mvvm;
using Client.Communication;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.LibBO.DTOs;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Data;
using PutCall = Client.UI.Data.PutCall;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UI.Utilities;
using Client.UI.ViewModels;

namespace Client.UI
{
    public static class UIHelper
    {


        /// <summary>
        /// Inner query for the equity positions stream. GetPositionDataProvider rewrites it on each
        /// lookup, and GetPosition, GetPositionObservable and UnsubscribePosition read it. It stays
        /// null until the first lookup, which is why UnsubscribePosition returns early in that
        /// case.
        /// </summary>
        private static QueryRequest PositionParameter { get; set; }

        /// <summary>
        /// Validates the order feilds which needs to be validated and fills the data in the dictionary.
        /// </summary>
        /// <param name="dataDict">Dictionary to be filled</param>
        /// <param name="properties">Collection of properties of the object</param>
        /// <param name="sourceObject">object for reading the values</param>
        /// <param name="IsPeg">specifies if it is a peg order</param>
        /// <param name="PegPrice">price value in case peg order is modified</param>

        /// <returns>Validation messages; empty if all fields are valid</returns>
        public static string ValidateFeildsAndFillData(ref IDictionary<string, object> dataDict, PropertyDescriptorCollection properties, object sourceObject, bool IsPeg = false, decimal PegPrice = 0, bool IsOptionOrder = false, bool IsComplexOrder = false, bool IsFractionalAllowed = true)
        {
            // Each message ends with a \r, so an empty result means every checked field passed;
            // callers test the string for emptiness rather than a separate flag.
            StringBuilder bufMsgValidation = new StringBuilder(string.Empty);
            // Order type, side and account are read before the loop because several cases below
            // depend on them, whatever order the properties are visited in.
            string OrderType = properties.Find("OrdType", true)?.GetValue(sourceObject) as string;
            string OrderSide = properties.Find("Side", true)?.GetValue(sourceObject) as string;
            string account = properties.Find("Account", true)?.GetValue(sourceObject) as string;
            object isFractional = properties.Find("IsFractional", true)?.GetValue(sourceObject);
            object isOptionTrade = properties.Find("IsOptionTrade", true)?.GetValue(sourceObject);
            object isEvenComplex = properties.Find("IsEvenComplex", true)?.GetValue(sourceObject);
            // Codes "3" and "4" turn on the stop-price check and codes "2" and "4" turn on the
            // limit-price check, so "4" sets both flags.
            bool bIsStop = OrderType == "4" || OrderType == "3";
            bool bIsLimit = OrderType == "4" || OrderType == "2";
            // False only for a complex order whose side is "5", the code the complex summary shows
            // as Even; in that case the Price case expects a zero price instead of a positive one.
            // Example: IsComplexOrder true with Side "5" gives false, and any other side gives
            // true.
            bool bPackageDebitOrCredit = OrderSide != "5" || !IsComplexOrder;
            // Running order quantity for the MaxFloor case. It is set from OrderQty or
            // CompleteQty, so MaxFloor must come after the quantity property in the collection;
            // otherwise the floor is compared with 0.
            decimal CompleteFracQty = 0;
            CompleteFracQty = 0;

            foreach (PropertyDescriptor property in properties)
            {
                // Each value is read once. A case may replace propValue, and whatever propValue
                // holds when the switch ends is what gets stored in dataDict.
                object propValue = property.GetValue(sourceObject);
                string name = property.Name;
                switch (name)
                {
                    case "Side":
                        // For an even complex package, a side of "5" is rewritten to "1" before
                        // the permission checks, so "1" is both validated and stored in the
                        // dictionary.
                        if (Convert.ToBoolean(isEvenComplex))
                            if (OrderSide == "5") propValue = "1";

                        if (propValue == null) bufMsgValidation.Append($"Invalid {(IsComplexOrder ? "Package " : "")}Side Selected!\r");
                        else if (!StaticData.Instance.CmbSides.Contains(propValue as string))
                        {
                            bufMsgValidation.Append($"You are not permitted for the {(IsComplexOrder ? "Package " : "")}Side\r");
                        }
                        else if (!IsOptionOrder && !IsComplexOrder && account != null && StaticData.Instance.CmbAccountSides.TryGetValue(account, out var sides))
                        {
                            if (!sides.TryGetValue(propValue as string, out var side))
                            {
                                bufMsgValidation.Append("The account is not permitted for this Side\r");
                            }
                        }
                        break;
                    case "OrderQty":
                        // Fractional orders carry their quantity in CompleteQty, so OrderQty is
                        // skipped for them. Otherwise the value is unboxed as long, so the
                        // property must hold a long.
                        if (Convert.ToBoolean(isFractional)) break;
                        // Only a positive quantity is recorded. For example, 300 sets
                        // CompleteFracQty to 300, while 0 leaves the earlier value in place and
                        // adds the invalid-quantity message.
                        CompleteFracQty = (long)propValue > 0 ? (long)propValue : CompleteFracQty;
                        if ((long)propValue <= 0) bufMsgValidation.Append($"Invalid {(IsComplexOrder ? "Package " : "")}Quantity Provided!\r");
                        break;
                    case "CompleteQty":
                        // Counterpart of the OrderQty case: the decimal CompleteQty is checked
                        // only when IsFractional is true.
                        if (!Convert.ToBoolean(isFractional)) break;

                        // When fractional orders are not allowed, break skips the remaining
                        // quantity checks, so this property produces one message only.
                        if (!IsFractionalAllowed)
                        {
                            bufMsgValidation.Append("Fractional Order is not permitted\r");
                            break;
                        }

                        CompleteFracQty = (decimal)propValue > 0 ? (decimal)propValue : CompleteFracQty;
                        if ((decimal)propValue <= 0) bufMsgValidation.Append("Invalid Quantity Provided!\r");
                        if (IsOptionOrder) { bufMsgValidation.Append("Fractional Options Order is not permitted\r"); }
                        break;
                    case "Symbol":
                        if (!IsOptionOrder && string.IsNullOrEmpty(propValue as string))
                            bufMsgValidation.Append("Symbol Not Provided!\r");
                        break;
                    case "Price":

                        // For peg orders the supplied PegPrice replaces the entered price, and
                        // that peg value is what gets validated and written to the dictionary.
                        propValue = IsPeg ? PegPrice : propValue;
                        // A non-positive price is an error only for the limit-type codes and only
                        // when the package is not an even one. For example, type "2" with price 0
                        // fails, while type "1" with price 0 passes.
                        if (OrderType != null && Convert.ToDecimal(propValue) <= 0
                            && bIsLimit && bPackageDebitOrCredit)
                            bufMsgValidation.Append($"Invalid {(IsComplexOrder ? "Package " : "")}Price Provided!\r");

                        // Reverse rule for an even complex package: any price above zero is
                        // rejected, so such a package must carry a zero price.
                        if (IsComplexOrder && !bPackageDebitOrCredit && Convert.ToDecimal(propValue) > 0)
                        {
                            bufMsgValidation.Append($"Choose Debit or Credit for non-zero {(IsComplexOrder ? "Package " : "")}price.\r");
                        }
                        break;
                    case "Account":
                        if (string.IsNullOrEmpty(propValue as string))
                            bufMsgValidation.Append("Invalid Account Provided!\r");
                        else if (!StaticData.Instance.CmbAccounts.Contains(propValue as string))
                        {
                            bufMsgValidation.Append("You are not permitted for the Account\r");
                        }
                        break;
                    case "Destination":
                        // Reads dataDict["Account"] with the indexer, which needs an Account entry
                        // already in the dictionary. Either the Account property is visited before
                        // Destination or the caller pre-fills it; otherwise the lookup throws
                        // KeyNotFoundException.
                        bufMsgValidation.Append(ValidateDestination(propValue as string, dataDict["Account"], IsOptionOrder, IsComplexOrder, Convert.ToBoolean(isFractional)));
                        break;
                    case "Rule80A":
                        // Rule80A is overwritten with the char 'P' whatever the source object
                        // held, and that char is what is stored.
                        propValue = 'P';
                        break;
                    case "UserName":
                        // A user name passes only when it is non-empty and contains an @ sign. The
                        // break inside the if only leaves the switch, so the value is still stored
                        // below.
                        if (propValue != null && !string.IsNullOrEmpty(propValue.ToString()) && propValue.ToString().Contains("@"))
                        {
                            break;
                        }
                        else
                        {
                            bufMsgValidation.Append("Please enter valild Username with Company ID!\r");
                        }
                        break;
                    case "StopPx":
                        // Stop price must be positive for the stop-type codes "3" and "4"; other
                        // order types ignore it.
                        if (OrderType != null && Convert.ToDecimal(propValue) <= 0 && bIsStop)
                            bufMsgValidation.Append("Invalid Stop Price Provided!\r");
                        break;
                    case "MaxFloor":
                        // MaxFloor is unboxed as long. A positive floor must be strictly below the
                        // order quantity: with quantity 500, a floor of 500 adds the equal message
                        // and 600 adds the greater message. A floor of 0 passes.
                        if ((long)propValue > 0)
                        {
                            if ((long)propValue > CompleteFracQty) bufMsgValidation.Append("Max Floor is greater than Quantity!\r");
                            if ((long)propValue == CompleteFracQty) bufMsgValidation.Append("Max Floor is equal to Quantity!\r");
                        }

                        if ((long)propValue < 0) bufMsgValidation.Append("Invalid MaxFloor Provided!\r");
                        break;
                    case "OrdType":
                        {
                            // The same even-package substitution as in the Side case, here applied
                            // to the order-type value itself, so the stored OrdType becomes "1"
                            // when the side is "5".
                            if (Convert.ToBoolean(isEvenComplex))
                                if (OrderSide == "5") propValue = "1";

                            if (string.IsNullOrEmpty(propValue as string))
                                bufMsgValidation.Append("Invalid Order Type Provided!\r");
                            else
                            {
                                // Option orders are checked against CmbOptionOrderTypes and all
                                // other orders against CmbOrderTypes.
                                if (IsOptionOrder && !StaticData.Instance.CmbOptionOrderTypes.Contains(propValue as string))
                                {
                                    bufMsgValidation.Append("You are not permitted for the Order Type\r");
                                }
                                else if (!IsOptionOrder && !StaticData.Instance.CmbOrderTypes.Contains(propValue as string))
                                {
                                    bufMsgValidation.Append("You are not permitted for the Order Type\r");
                                }
                            }
                        }
                        break;
                    case "TimeInForce":
                        if (string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Invalid TIF Provided!\r");
                        else
                        {
                            // Single-leg equity orders use CmbTIF; option and complex orders use
                            // CmbOptionTIF instead.
                            if (!IsOptionOrder && !IsComplexOrder && !StaticData.Instance.CmbTIF.Contains(propValue as string))
                            {
                                bufMsgValidation.Append("You are not permitted for the Time In Force\r");
                            }
                            else if (IsOptionOrder || IsComplexOrder)
                            {
                                if (!StaticData.Instance.CmbOptionTIF.Contains(propValue as string))
                                {
                                    bufMsgValidation.Append("You are not permitted for the Time In Force\r");
                                }
                            }
                        }
                        break;
                    case "StrikePrice":
                        // Strike, underlying, ticker and put/call are required only for option
                        // orders; equity orders let these properties through unchecked.
                        if (IsOptionOrder && Convert.ToDecimal(propValue) <= 0) bufMsgValidation.Append("Invalid Strike Price Provided!\r");
                        break;
                    case "UnderlyingSymbol":
                        if (IsOptionOrder && string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Underlying Symbol Not Provided!\r");
                        break;
                    case "OptionSymbol":
                        if (IsOptionOrder && string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Ticker Symbol Not Provided!\r");
                        break;
                    case "PutOrCall":
                        if (IsOptionOrder)
                        {
                            if (string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Put/Call Not Provided!\r");
                            else if (!StaticData.Instance.CmbPutCall.Contains(propValue as string))
                            {
                                bufMsgValidation.Append("You are not permitted for the Put/Call\r");
                            }
                        }
                        break;
                    case "ExpiryDate":
                        // Expiry must be today or later according to IsDateAllowed;
                        // Convert.ToDateTime throws on a value it cannot parse.
                        if (IsOptionOrder && !IsDateAllowed(Convert.ToDateTime(propValue)))
                            bufMsgValidation.Append("Invalid Expiry Date!\r");
                        break;
                    case "CustomerOrFirm":
                        // Capacity and SELVATRO are required for both option and complex orders,
                        // and capacity must also appear in CmbCustomerOrFirm.
                        if (IsOptionOrder || IsComplexOrder)
                        {
                            if (string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Capacity Not Provided!\r");
                            else if (!StaticData.Instance.CmbCustomerOrFirm.Contains(propValue as string))
                            {
                                bufMsgValidation.Append("You are not permitted for the Capacity\r");
                            }
                        }
                        break;
                    case "Selvatro":
                        if ((IsOptionOrder || IsComplexOrder) && string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("SELVATRO Not Provided!\r");
                        break;
                }
                // Every property is copied into dataDict, including values that failed validation,
                // so the dictionary is filled even when the returned message is not empty.
                dataDict[property.Name] = propValue;
            }
            return bufMsgValidation.ToString();
        }



        public static string ValidateEquityFieldldsAndFillData(ref IDictionary<string, object> order, PropertyDescriptorCollection properties, BindableOEMessage OEMessage, bool IsPeg = false, decimal PegPrice = 0, bool IsOptionOrder = false, bool IsComplexOrder = false)
        {
            // Runs the general validator as a single-leg equity order with fractional quantities
            // allowed, then appends the equity-only rules below to its messages.
            var errorMsg = ValidateFeildsAndFillData(ref order, properties, OEMessage, IsPeg, PegPrice, false, false, true);

            // A fractional order must use type "1". Any other non-empty type adds a message that
            // names the chosen type, taken from CmbOrderTypes.
            if (OEMessage.IsFractional && !string.IsNullOrEmpty(OEMessage.OrdType) && OEMessage.OrdType != "1")
            {
                errorMsg += "Fractional Order cannot be created with " +
                StaticData.Instance.CmbOrderTypes[OEMessage.OrdType].GetValueOrDefault("Name", "") +
                " Order!\r" +
                "Order Type Mkt is supported for fractional quantity.\r";
            }

            if (OEMessage.IsFractional && OEMessage.IsAwayTrade)
            {
                errorMsg += "Fractional Order is not supported for Away Trade.";
            }

            // Away trades must use type "2". Other non-empty types add a message naming the chosen
            // type.
            if (OEMessage.IsAwayTrade && !string.IsNullOrEmpty(OEMessage.OrdType) && OEMessage.OrdType != "2")
            {
                errorMsg += "Away Trade Order cannot be created with " +
                StaticData.Instance.CmbOrderTypes[OEMessage.OrdType].GetValueOrDefault("Name", "") +
                " Order!\r" +
                "Order Type LMT is supported for Away Trade.\r";
            }
            return errorMsg.ToString();

        }
        /// <summary>
        /// Validates the Destination against the selected account
        /// </summary>
        private static string ValidateDestination(string destination, object account, bool IsOptionOrder, bool IsComplexOrder = false, bool IsFractional = false)
        {
            // Returns no destination error when the account is null, empty or unknown, because the
            // Account case reports those problems itself.
            if (account == null) return string.Empty;
            if (string.IsNullOrEmpty(account.ToString())) return string.Empty;
            if (!StaticData.Instance.CmbAccounts.Contains(account.ToString())) return string.Empty;
            // The account's attribute record supplies the Booth value that selects the permitted
            // destinations below.
            ExpandoObject accountAttributes = StaticData.Instance.CmbAccounts[account.ToString()];
            if (string.IsNullOrEmpty(destination)) return "Invalid Destination Provided!\r";
            // Destination "L" is accepted for any known account without a permission lookup.
            if (destination == "L") return string.Empty;

            // Plain equity destinations are keyed as account, underscore, destination. For
            // example, account "A1" with destination "X" looks up "A1_X", and a hit means the
            // destination is permitted.
            if (!IsOptionOrder && !IsComplexOrder && !IsFractional)
                if (StaticData.Instance.GetAccountBasedDestinations(account.ToString(), DestinationType.Equity, accountAttributes.GetValue<string>("Booth")) is ObservableKeyedCollection<string, ExpandoObject> equityDestinations)
                    if (equityDestinations.TryGetValue(account + "_" + destination, out var permittedDestinations))
                        return string.Empty;

            // For option and complex orders it is enough that the account has any destination of
            // that type; the chosen destination value is not matched against the list.
            if (IsOptionOrder && !IsComplexOrder && StaticData.Instance.GetAccountBasedDestinations(account.ToString(), DestinationType.Option, accountAttributes.GetValue<string>("Booth")).Any())
                return string.Empty;

            if (IsComplexOrder && StaticData.Instance.GetAccountBasedDestinations(account.ToString(), DestinationType.Complex, accountAttributes.GetValue<string>("Booth")).Any())
                return string.Empty;

            // Fractional orders use the same account_destination key, looked up in the fractional
            // destination list.
            if (IsFractional)
                if (StaticData.Instance.GetAccountBasedDestinations(account.ToString(), DestinationType.Fractional, accountAttributes.GetValue<string>("Booth")) is ObservableKeyedCollection<string, ExpandoObject> fractionalDestinations)
                    if (fractionalDestinations.TryGetValue(account + "_" + destination, out var permittedDestinations))
                        return string.Empty;

            // Reached only when none of the rules above accepted the destination.
            return "You are not permitted for the Destination\r";

        }


        /// <summary>
        /// Side codes accepted for the option legs of a complex order.
        /// </summary>
        private static List<string> OptionSides = new List<string>() { "1", "2" };
        /// <summary>
        /// Unlike the order validator, this returns one list entry per failed rule and fills no
        /// dictionary. Equity legs skip the option-only checks on strike, ticker, put/call and
        /// expiry.
        /// </summary>
        public static List<string> ValidateComplexFields(PropertyDescriptorCollection properties, object sourceObject, string accountId, bool IsEquityLeg = false)
        {
            List<string> ret = new List<string>();
            foreach (PropertyDescriptor property in properties)
            {
                object propValue = property.GetValue(sourceObject);
                string name = property.Name;
                switch (name)
                {
                    case "Side":
                        if (propValue == null) ret.Add("Leg Side(s) Not Provided!\r");
                        else if (IsEquityLeg)
                        {
                            // An equity leg's side must be in CmbSides and, when an account is
                            // given, also allowed for that account by IsSideAllowed.
                            if (!StaticData.Instance.CmbSides.Contains(propValue as string) || ((!string.IsNullOrEmpty(accountId)) && !IsSideAllowed(accountId, propValue as string)))
                            {
                                ret.Add("You are not permitted for the Leg Side(s)\r");
                                // continue moves straight to the next property once the equity-leg
                                // message has been added.
                                continue;
                            }
                        }

                        if (!IsEquityLeg && !OptionSides.Contains(propValue as string))
                            ret.Add("You are not permitted for the Leg Side(s)\r");

                        break;
                    case "Symbol":
                        if (string.IsNullOrEmpty(propValue as string)) ret.Add("Symbol Not Provided!\r");
                        break;
                    case "StrikePrice":
                        if (!IsEquityLeg && (propValue == null || Convert.ToDecimal(propValue) <= 0)) ret.Add("Invalid Leg Strike Price(s) Provided!\r");
                        break;
                    case "UnderlyingSymbol":
                        if (string.IsNullOrEmpty(propValue as string)) ret.Add("Underlying Leg Symbol(s) Not Provided!\r");
                        break;
                    case "OptionSymbol":
                        if (!IsEquityLeg && string.IsNullOrEmpty(propValue as string)) ret.Add("Leg Ticker Symbol(s) Not Provided!\r");
                        break;
                    case "PutOrCall":
                        if (!IsEquityLeg)
                        {
                            if (!string.IsNullOrEmpty(propValue as string))
                            {
                                string getPutCall = propValue as string;
                                // Leg put/call text "Put" or "P" (trimmed) becomes "0", and any
                                // other non-empty text becomes "1", before the CmbPutCall
                                // permission check.
                                if ((getPutCall.Trim() == "Put" || getPutCall.Trim() == "P") == true)
                                {
                                    getPutCall = "0";
                                }
                                else
                                {
                                    getPutCall = "1";
                                }

                                if (!StaticData.Instance.CmbPutCall.Contains(getPutCall))
                                    ret.Add("You are not permitted for the Leg Put/Call(s)\r");
                            }
                            else
                                ret.Add("Leg Put/Call(s) Not Provided!\r");
                        }
                        break;
                    case "ExpiryDate":
                        if (!IsEquityLeg && !IsDateAllowed(Convert.ToDateTime(propValue)))
                            ret.Add("Invalid Leg Expiry Date(s)!\r");
                        break;
                    case "Quantity":
                        // Quantity is unboxed as decimal and Ratio as int below, so the leg object
                        // must expose exactly those types.
                        if ((decimal)propValue <= 0m)
                            ret.Add("Invalid Leg Quantity(s) Provided!\r");
                        break;
                    case "Ratio":
                        if ((int)propValue <= 0)
                            ret.Add("Invalid Leg Ratio(s) Provided!\r");
                        break;
                }
            }
            return ret;
        }
        public static bool IsDateAllowed(DateTime _date)
        {
            // True for today and any later date. Only the date parts are compared, so any time of
            // day on today's date still passes.
            return DateTime.Today.Date > _date.Date ? false : true;
        }
        public static bool IsDVPAccount(string _Account)
        {
            string accountType = string.Empty;
            // An account counts as DVP only when it is known in CmbAccounts and its AccountType
            // attribute is "D"; empty or unknown accounts give false.
            if (!string.IsNullOrEmpty(_Account) && StaticData.Instance.CmbAccounts.Contains(_Account))
            {
                accountType = StaticData.Instance.CmbAccounts[_Account].GetValueOrDefault("AccountType", "");
            }

            return accountType == "D" ? true : false;
        }
        public static bool IsSideAllowed(string accountId, string side)
        {

            // Three outcomes: an empty account gives false, an account missing from
            // CmbAccountSides gives true (no restriction), and a listed account allows only the
            // sides listed for it.
            if (!string.IsNullOrEmpty(accountId))
            {

                if (StaticData.Instance.CmbAccountSides.ContainsKey(accountId))
                {
                    if (StaticData.Instance.CmbAccountSides[accountId].Contains(side))
                    {
                        return true;
                    }
                    return false;
                }
                return true;

            }
            return false;
        }


        public static string OrderFatFingerChecks(BindableOEMessage currOrder, BindableOEMessage lastOrder, L1Quote QuoteInfo, GeneralSettings generalSttings,
                                                 Position position, TicketSettings ticketSettings, bool IsPeg = false, decimal PegPrice = 0)
        {
            // Warnings are concatenated into one string; an empty string means none of the enabled
            // checks fired.
            string ValidationMessage = string.Empty;
            double PercentageAway = 0;
            // The effective price is the entered price, or PegPrice for peg orders. That value is
            // used for the distance checks and the duplicate comparison.
            decimal Price = IsPeg == false ? Convert.ToDecimal(currOrder.Price) : PegPrice;
            // Amount over the share limit, used only in the max-shares message: 1,500 shares
            // against a limit of 1,000 gives 500.
            decimal MaxShareExceed = currOrder.CompleteQty - generalSttings.MaxShares;
            double CentsAway = 0;

            switch (currOrder.Side)
            {
                case OrderSide.Buy:
                case OrderSide.Short:
                    {
                        // Buy and short orders measure distance from the bid. A zero bid falls
                        // back to the last displayed price, and a zero there falls back to the
                        // close.
                        var basePrice = QuoteInfo.Bid != 0 ? QuoteInfo.Bid : QuoteInfo.DisplayLast != 0 ? QuoteInfo.DisplayLast : QuoteInfo.Close;
                        if (basePrice > 0)
                        {
                            // Percentage and cents distance from the base price, both positive
                            // whichever side of the base the price is on. For example, price 10.50
                            // against a base of 10.00 gives 5 percent and 50 cents.
                            PercentageAway = Math.Abs(((Convert.ToDouble(Price) - basePrice) / basePrice) * 100);
                            CentsAway = (Convert.ToDouble(Price) > basePrice) ? (double)(Price * 100m) - (basePrice * 100) : (basePrice * 100) - (double)(Price * 100m);
                        }
                        break;
                    }
                case OrderSide.Sell:
                    {
                        // Sell orders measure from the ask, with the same fallbacks to last price
                        // and close.
                        var basePrice = QuoteInfo.Ask != 0 ? QuoteInfo.Ask : ((QuoteInfo.DisplayLast != 0) ? QuoteInfo.DisplayLast : QuoteInfo.Close);
                        // When no base price above zero is found, both distances stay 0 and
                        // neither distance check below fires.
                        if (basePrice > 0)
                        {
                            PercentageAway = Math.Abs(((Convert.ToDouble(Price) - basePrice) / basePrice) * 100);
                            CentsAway = (Convert.ToDouble(Price) > basePrice) ? (double)(Price * 100m) - (basePrice * 100) : (basePrice * 100) - (double)(Price * 100m);
                        }
                        break;
                    }
            }


            // Distance checks are skipped for MKT and STP orders. Each check also needs its Allow
            // flag set and a distance above the configured limit.
            if (currOrder.OrdType != OrderTypes.MKT && currOrder.OrdType != OrderTypes.STP)
            {

                // The message carries the computed percentage itself, formatted through
                // FormatPrice with the ticket settings.
                if (PercentageAway > 0 && PercentageAway > (double)generalSttings.PercentageAway && generalSttings.AllowPercentageAway)
                    ValidationMessage += "Price % away exceeded by : " + UIHelper.FormatPrice(ticketSettings, (decimal)PercentageAway) + " %  !\r";

                if (CentsAway > 0 && CentsAway > (double)generalSttings.CentsAway && generalSttings.AllowCentsAway)
                    ValidationMessage += "Cents away exceeded by : " + UIHelper.FormatPrice(ticketSettings, (decimal)CentsAway) + " cents  ! \r";

            }


            // The share limit applies only when AllowMaxShares is set; the excess computed above
            // is formatted with the general settings' own TicketSettings.
            if (currOrder.CompleteQty > generalSttings.MaxShares && generalSttings.AllowMaxShares)
                ValidationMessage += "Max shares exceeded by : " + UIHelper.FormatPrice(generalSttings.TicketSettings, MaxShareExceed) + " ! \r";

            // Runs only when duplicates are not allowed. The new order is flagged only if all nine
            // fields match the previous one, so any single difference, such as text or
            // destination, lets it through.
            if (lastOrder != null && !generalSttings.AllowDuplicateOrder)
            {
                if (lastOrder.Text == currOrder.Text &&
                    lastOrder.TimeInForce == currOrder.TimeInForce &&
                    lastOrder.CompleteQty == currOrder.CompleteQty &&
                    lastOrder.Price == Price &&
                    lastOrder.Destination == currOrder.Destination &&
                    lastOrder.StopPx == currOrder.StopPx &&
                    lastOrder.Symbol == currOrder.Symbol &&
                    lastOrder.Account == currOrder.Account &&
                    lastOrder.Side == currOrder.Side)
                {
                    ValidationMessage += "Duplicate order !\r";
                }
            }

            if (currOrder.Side == "2" && !generalSttings.AllowLongSalesBypassLocateReq)
            {
                // For side "2" with the bypass setting off, warns when a position exists with no
                // long quantity, or when its quantity is below the order quantity. With a null
                // position both comparisons are false and no warning is added. For example, 200
                // held against an order of 300 warns.
                if ((position != null && position?.CompleteExecQty <= 0) || position?.CompleteExecQty < currOrder.CompleteQty)
                {
                    ValidationMessage += "Long sales are bypassing the locate requirement  !\r";
                }
            }
            return ValidationMessage;
        }



        #region Format Methods
        /// <summary>
        /// Uses the QuantityFormat of a TextFormatter or TicketSettings; any other setting object,
        /// null included, falls back to the default decimal ToString.
        /// </summary>
        public static string FormatQuantity(object setting, decimal orderQty)
        {
            if (setting is TextFormatter textFormatter)
                return orderQty.ToString(textFormatter.QuantityFormat);
            if (setting is TicketSettings ticketSettings)
                return orderQty.ToString(ticketSettings.QuantityFormat);
            else
                return orderQty.ToString();
        }
        public static string FormatPrice(object setting, decimal? price, bool isComplex = false)
        {
            // Zero prints as "Mkt" for single orders before the setting is examined. Complex
            // prices pass isComplex, so a zero package price prints as a number instead.
            if (price == decimal.Zero && !isComplex) return "Mkt";
            if (setting is TextFormatter textFormatter)
            {
                // A null price returns null for the two known setting types, while the final
                // fallback prints an empty string for null.
                if (price == null)
                    return null;
                return ((decimal)price).ToString(textFormatter.PriceDecimalPlaces);
            }
            if (setting is TicketSettings ticketSettings)
            {
                if (price == null)
                    return null;
                return ((decimal)price).ToString(ticketSettings.PriceDecimalPlaces);
            }
            else
                return price.ToString();
        }
        #endregion

        #region Summary Methods

        public static string GetOrderSummary(BindableOEMessage OEMessage, object setting, bool IsPeg = false, decimal price = 0, IEnumerable<ComplexLegData> Legs = null)
        {

            // A non-zero QOrderID marks an existing order and switches the heading from
            // send-to-destination wording to modify wording.
            bool bIsModify = OEMessage.QOrderID != 0;

            // Three layouts: single-leg option, complex package with legs, and equity.
            // Destination, account, TIF and capacity codes are turned into names through
            // StaticData, and unknown codes print blank.
            if (OEMessage.IsOptionTrade && !OEMessage.IsComplexTrade)
            {
                PutCall putOrCall = PutCall.NULL_PUT_CALL;
                if (!string.IsNullOrEmpty(OEMessage.PutOrCall))
                {
                    // The put/call text is read as a single character, and its numeric character
                    // code (for example '0' gives 48) is parsed into PutCall. char.Parse throws if
                    // the text is longer than one character.
                    int num = Convert.ToInt32(char.Parse(OEMessage.PutOrCall));
                    Enum.TryParse<PutCall>(num.ToString(), out putOrCall);
                }

                return "Are you sure you want to " +
                (!bIsModify ? "send the following order to '" + ((!string.IsNullOrEmpty(OEMessage.Destination) && StaticData.Instance.CmbDestinations.Contains(OEMessage.Destination))
                ? StaticData.Instance.CmbDestinations[OEMessage.Destination].GetValueOrDefault("Name", "") : "") + "' ?\n\n" :
                "modify your order as below ? \n\n") +
                "Side\t\t\t : " + $"{(OEMessage.Side == OrderSide.Buy ? "B" : "S")}{OEMessage.OpenClose}" +
                "\nSymbol\t\t\t : " + OEMessage.Symbol +
                "\nQuantity\t\t\t : " + (OEMessage.CompleteQty == 0 ? UIHelper.FormatQuantity(setting, OEMessage.OrderQty) : UIHelper.FormatQuantity(setting, OEMessage.CompleteQty)) +
                "\nPrice\t\t\t : " + UIHelper.FormatPrice(setting, IsPeg == true ? price : OEMessage.Price) +
                "\nAccount\t\t\t : " + (!string.IsNullOrEmpty(OEMessage.Account)
                && StaticData.Instance.CmbAccounts.Contains(OEMessage.Account)
                ? StaticData.Instance.CmbAccounts[OEMessage.Account].GetValueOrDefault("Name", "") : "") +
                "\nTIF\t\t\t : " + (!string.IsNullOrEmpty(OEMessage.TimeInForce)
                && StaticData.Instance.CmbOptionTIF.Contains(OEMessage.TimeInForce)
                ? StaticData.Instance.CmbOptionTIF[OEMessage.TimeInForce].GetValueOrDefault("Name", "") : "") +
                "\nSELVATRO\t\t\t : " + OEMessage.Selvatro +
                "\nCapacity\t\t\t : " + (!string.IsNullOrEmpty(OEMessage.CustomerOrFirm)
                && StaticData.Instance.CmbCustomerOrFirm.Contains(OEMessage.CustomerOrFirm)
                ? StaticData.Instance.CmbCustomerOrFirm[OEMessage.CustomerOrFirm].GetValueOrDefault("Name", "") : "") + "\n" +
                (!string.IsNullOrEmpty(OEMessage.CoveredOrUncovered)
                && StaticData.Instance.CmbCoveredOrUncovered.Contains(OEMessage.CoveredOrUncovered)
                ? ("Covered Or Uncovered\t : " + StaticData.Instance.CmbCoveredOrUncovered[OEMessage.CoveredOrUncovered].GetValueOrDefault("Name", "") + "\n")
                : string.Empty) +
                "Option Desc\t\t : " + OEMessage.UnderlyingSymbol +
                " " + DateUtils.ToLongDateFormat(OEMessage.ExpiryDate) +
                " " + OEMessage.StrikePrice.ToStrikePriceFormat() +
                " " + putOrCall;
            }
            else if (OEMessage.IsComplexTrade)
            {
                string FinalResult = "";

                FinalResult += "Are you sure you want to " +
                     (!bIsModify ? "send the following order to '" + ((!string.IsNullOrEmpty(OEMessage.Destination) && StaticData.Instance.CmbDestinations.Contains(OEMessage.Destination))
              ? StaticData.Instance.CmbDestinations[OEMessage.Destination].GetValueOrDefault("Name", "") : "") + "' ?\n\n" :
              "modify your order as below ? \n\n") +
                    "Side\t\t\t : " + (OEMessage.Side == "5" ? "Even" : StaticData.Instance.CmbSides[OEMessage.Side].GetValueOrDefault("ShortDesc", "")) +
                    "\nSymbol\t\t\t : " + OEMessage.Symbol + "-Complex" +
                    "\nQuantity\t\t\t : " + (OEMessage.CompleteQty == 0 ? UIHelper.FormatQuantity(setting, OEMessage.OrderQty) : UIHelper.FormatQuantity(setting, OEMessage.CompleteQty)) +
                    "\nPrice\t\t\t : " + UIHelper.FormatPrice(setting, IsPeg == true ? price : OEMessage.Price, true) + " " + (OEMessage.Side == OrderSide.Buy ? "DB" : OEMessage.Side == OrderSide.Sell ? "CR" : "EV") +
                    "\nAccount\t\t\t : " + ((!string.IsNullOrEmpty(OEMessage.Account)
                    && StaticData.Instance.CmbAccounts.Contains(OEMessage.Account)
                    ? StaticData.Instance.CmbAccounts[OEMessage.Account].GetValueOrDefault("Name", "") : "")) +
                    "\nTIF\t\t\t : " + StaticData.Instance.CmbOptionTIF[OEMessage.TimeInForce].GetValueOrDefault("Name", "") +
                    "\nSELVATRO\t\t\t : " + OEMessage.Selvatro +
                    "\nCapacity\t\t\t : " + StaticData.Instance.CmbCustomerOrFirm[OEMessage.CustomerOrFirm].GetValueOrDefault("Name", "") + "\n" +
                    (!string.IsNullOrEmpty(OEMessage.CoveredOrUncovered)
                    && StaticData.Instance.CmbCoveredOrUncovered.Contains(OEMessage.CoveredOrUncovered)
                    ? ("Covered Or Uncovered\t : " + StaticData.Instance.CmbCoveredOrUncovered[OEMessage.CoveredOrUncovered].GetValueOrDefault("Name", "") + "\n")
                    : string.Empty);
                string EquityLeg = "";
                string OptionLeg = "";
                OptionLeg += "\nOption Leg(s) :\n";
                OptionLeg += "Side\tQuantity\t   Price\tRatio\tOption Desc\n";
                // Legs must be supplied for complex trades because it is enumerated directly. Each
                // equity leg adds its own header block, option legs share the one header built
                // above, and the equity text is placed before the option text.
                foreach (ComplexLegData comLeg in Legs)
                {
                    if (comLeg.IsEquityLeg)
                    {
                        EquityLeg += "\nEquity Leg:\n";
                        EquityLeg += "Side\tQuantity\t   Price\tRatio\t\n";
                        EquityLeg += StaticData.Instance.CmbSides[comLeg.Side].GetValueOrDefault("ShortDesc", "") +
                         "\t" + UIHelper.FormatQuantity(setting, comLeg.Quantity) +
                         "\t   " + UIHelper.FormatPrice(setting, comLeg.Price) +
                         "\t" + comLeg.Ratio + "\n";
                    }
                    else
                        OptionLeg += $"{(comLeg.Side == OrderSide.Buy ? "B" : "S")}{comLeg.OpenClose}" +
                         "\t" + UIHelper.FormatQuantity(setting, comLeg.Quantity) +
                         "\t   " + UIHelper.FormatPrice(setting, comLeg.Price) +
                         "\t" + comLeg.Ratio +
                         "\t" + comLeg.OptionDesc + "\n";
                }
                FinalResult += EquityLeg + OptionLeg;
                return FinalResult;
            }
            else
            {

                string msgText = "Are you sure you want to " +
                            (!bIsModify ? "send the following order to '" + ((!string.IsNullOrEmpty(OEMessage.Destination) && StaticData.Instance.CmbDestinations.Contains(OEMessage.Destination))
                            ? StaticData.Instance.CmbDestinations[OEMessage.Destination].GetValueOrDefault("Name", "") : "") + "' ?\n\n" :
                            "modify your order as below ? \n\n") +
                            "Side\t : " + (!string.IsNullOrEmpty(OEMessage.Side) && StaticData.Instance.CmbSides.Contains(OEMessage.Side)
                            ? StaticData.Instance.CmbSides[OEMessage.Side].GetValueOrDefault("ShortDesc", "") : "") +
                            "\nSymbol\t : " + OEMessage.Symbol +
                            "\nQuantity\t : " + (OEMessage.CompleteQty == 0 ? UIHelper.FormatQuantity(setting, OEMessage.OrderQty) : UIHelper.FormatQuantity(setting, OEMessage.CompleteQty)) +
                            "\nPrice\t : " + (OEMessage.OrdType.Equals("3") == true ? "Stp\n" : (UIHelper.FormatPrice(setting, IsPeg == true ? price : OEMessage.Price) + "\n"));

                // Types "3" and "4" add a Stop Px line; for peg orders that line shows the peg
                // price rather than StopPx.
                if (OEMessage.OrdType.Equals("3") || OEMessage.OrdType.Equals("4"))
                {
                    msgText = msgText + "Stop Px.\t : " +
                            UIHelper.FormatPrice(setting, IsPeg == true ? price : OEMessage.StopPx) +
                            "\n";
                }

                msgText = msgText + "Account\t : " + (!string.IsNullOrEmpty(OEMessage.Account)
                            && StaticData.Instance.CmbAccounts.Contains(OEMessage.Account)
                            ? StaticData.Instance.CmbAccounts[OEMessage.Account].GetValueOrDefault("Name", "") : "") +
                            "\nTIF\t : " + (!string.IsNullOrEmpty(OEMessage.TimeInForce)
                            && StaticData.Instance.CmbTIF.Contains(OEMessage.TimeInForce)
                            ? StaticData.Instance.CmbTIF[(OEMessage.TimeInForce)].GetValueOrDefault("Name", "") : "") +
                            "\n";
                // An Expire line is added only for TIF "6" when an ExpireTime is set.
                return msgText + (!string.IsNullOrEmpty(OEMessage.TimeInForce) && OEMessage.TimeInForce == "6" && OEMessage.ExpireTime != null ?
                            ("Expire\t : " + OEMessage.ExpireTime?.ToDateTimeUsFormat() + "\n") : string.Empty);
            }
        }


        /// <summary>
        /// Builds the same confirmation text from a loosely typed order record. Fields are read
        /// with defaults, except OrdType in the non-option branch, which is read with GetValue and
        /// so must be present.
        /// </summary>
        public static string GetOrderSummary(ExpandoObject order, object setting)
        {

            bool bIsModify = order.GetValueOrDefault<long>("QOrderID", 0) != 0;
            decimal CompleteQty = order.GetValueOrDefault<decimal>("CompleteQty", 0);

            // Option orders end with an option description built from the underlying, the expiry
            // from GetExpirydate, the strike and the put/call name from CmbPutCall.
            if (order.GetValueOrDefault<bool>("IsOptionTrade", false))
            {
                return "Are you sure you want to " +
                (!bIsModify ? "send the following order to '" + ((!string.IsNullOrEmpty((string)order.GetValueOrDefault<string>("Destination", "")) && StaticData.Instance.CmbDestinations.Contains((string)order.GetValueOrDefault<string>("Destination", "")))
                ? StaticData.Instance.CmbDestinations[((string)order.GetValueOrDefault<string>("Destination", ""))].GetValueOrDefault("Name", "") : "") + "' ?\n\n" :
                "modify your order as below ? \n\n") +
                "Side\t\t : " + $"{(((string)order.GetValueOrDefault<string>("Side", "")) == OrderSide.Buy ? "B" : "S")}{(order.GetValueOrDefault<object>("OpenClose", ""))}" +
                "\nSymbol\t\t : " + (order.GetValueOrDefault<string>("Symbol", "")) +
                "\nQuantity\t\t : " + (CompleteQty == 0 ? UIHelper.FormatQuantity(setting, (decimal)(order.GetValueOrDefault<long>("OrderQty", 0))) : UIHelper.FormatQuantity(setting, CompleteQty)) +
                "\nPrice\t\t : " + UIHelper.FormatPrice(setting, Convert.ToDecimal(order.GetValueOrDefault<object>("Price", 0))) +
                "\nAccount\t\t : " + (!string.IsNullOrEmpty(order.GetValueOrDefault<string>("Account", ""))
                && StaticData.Instance.CmbAccounts.Contains(order.GetValueOrDefault<string>("Account", ""))
                ? StaticData.Instance.CmbAccounts[order.GetValueOrDefault<string>("Account", "")].GetValueOrDefault("Name", "") : "") +
                "\nSELVATRO\t\t : " + (order.GetValueOrDefault<string>("Selvatro", "")) +
                "\nCapacity\t\t : " + (!string.IsNullOrEmpty(order.GetValueOrDefault<string>("CustomerOrFirm", ""))
                && StaticData.Instance.CmbCustomerOrFirm.Contains(order.GetValueOrDefault<string>("CustomerOrFirm", ""))
                ? StaticData.Instance.CmbCustomerOrFirm[order.GetValueOrDefault<string>("CustomerOrFirm", "")].GetValueOrDefault("Name", "") : "") +
                (!string.IsNullOrEmpty(order.GetValueOrDefault<string>("CoveredOrUncovered", ""))
                && StaticData.Instance.CmbCoveredOrUncovered.Contains(order.GetValueOrDefault<string>("CoveredOrUncovered", ""))
                ? ("\nCovrd/Uncovrd\t : " + StaticData.Instance.CmbCoveredOrUncovered[order.GetValueOrDefault<string>("CoveredOrUncovered", "")].GetValueOrDefault("Name", ""))
                : string.Empty) +
                "\nOption Desc\t : " + (order.GetValueOrDefault<string>("UnderlyingSymbol", "")) +
                " " + GetExpirydate(order) +
                " " + (order.GetValueOrDefault<decimal>("StrikePrice", 0)).ToStrikePriceFormat() +
                " " + (!string.IsNullOrEmpty(order.GetValueOrDefault<string>("PutOrCall", ""))
                && StaticData.Instance.CmbPutCall.Contains(order.GetValueOrDefault<string>("PutOrCall", ""))
                ? StaticData.Instance.CmbPutCall[order.GetValueOrDefault<string>("PutOrCall", "")].GetValueOrDefault("Name", "") : "");
            }


            // Non-option records show side name, symbol, quantity, price (or Stp), an optional
            // stop line and the account; no TIF line is added in this branch.
            string msgText = "Are you sure you want to " +
                        (!bIsModify ? "send the following order to '" + ((!string.IsNullOrEmpty((string)order.GetValueOrDefault<string>("Destination", "")) && StaticData.Instance.CmbDestinations.Contains((string)order.GetValueOrDefault<string>("Destination", "")))
                        ? StaticData.Instance.CmbDestinations[((string)order.GetValueOrDefault<string>("Destination", ""))].GetValueOrDefault("Name", "") : "") + "' ?\n\n" :
                        "modify your order as below ? \n\n") +
                        "Side         : " + (!string.IsNullOrEmpty(order.GetValueOrDefault<string>("Side", "")) && StaticData.Instance.CmbSides.Contains(order.GetValueOrDefault<string>("Side", ""))
                        ? StaticData.Instance.CmbSides[order.GetValueOrDefault<string>("Side", "")].GetValueOrDefault("Name", "") : "") +
                        "\nSymbol    : " + order.GetValueOrDefault<string>("Symbol", "") +
                        "\nQuantity  : " + (CompleteQty == 0 ? UIHelper.FormatQuantity(setting, (decimal)(order.GetValueOrDefault<long>("OrderQty", 0))) : UIHelper.FormatQuantity(setting, CompleteQty)) +
                        "\nPrice        : " + ((order.GetValue<object>("OrdType").Equals("3") == true ? "Stp\n" : (UIHelper.FormatPrice(setting, Convert.ToDecimal(order.GetValueOrDefault<object>("Price", 0))) + "\n")));

            if (order.GetValue<object>("OrdType").Equals("3") || order.GetValue<object>("OrdType").Equals("4"))
            {
                msgText = msgText + "Stop Px.\t : " +
                        UIHelper.FormatPrice(setting, Convert.ToDecimal(order.GetValueOrDefault<object>("StopPx", 0))) +
                        "\n";
            }
            msgText = msgText + "Account   : " + (!string.IsNullOrEmpty(order.GetValueOrDefault<string>("Account", ""))
                        && StaticData.Instance.CmbAccounts.Contains(order.GetValueOrDefault<string>("Account", ""))
                        ? StaticData.Instance.CmbAccounts[order.GetValueOrDefault<string>("Account", "")].GetValueOrDefault("Name", "") : "") + "\n";

            return msgText;
        }
        private static string GetExpirydate(ExpandoObject order)
        {

            // Year is the first four characters of MaturityMonthYear, and month is the next two
            // once dashes are removed, so both YYYYMM and YYYY-MM forms work. The day comes from
            // MaturityDay. A missing field makes Substring or the DateTime constructor throw.
            DateTime finalExpDate = new DateTime(Convert.ToInt32((order.GetValueOrDefault<string>("MaturityMonthYear", null)).Substring(0, 4)), Convert.ToInt32((order.GetValueOrDefault<string>("MaturityMonthYear", null)).Replace("-", "").Substring(4, 2)), order.GetValueOrDefault<int>("MaturityDay", 0));
            return DateUtils.ToLongDateFormat(finalExpDate);

        }


        public static string GetPositionSummary(Position position, object setting, bool IsModify = false, bool isDel = false)
        {
            string MsgText = "";
            string MsgDes = "";
            // Modify shows only quantity and average price. Create or delete also shows symbol,
            // account name and, for options, the option description; isDel matters only when
            // IsModify is false.
            if (IsModify)
            {
                MsgText = "modify position as below? \n\n";
                MsgDes = "Quantity  : " + UIHelper.FormatQuantity(setting, position.CompleteExecQty) +
                     "\nAvg Price : " + UIHelper.FormatPrice(setting, Convert.ToDecimal(position.AvgPrice)) +
                     "\n";
            }
            else if (!IsModify)
            {

                MsgText = isDel ? "delete following position ? \n\n" : "create following position ? \n\n";

                MsgDes = "Symbol          : " + position.Symbol +
                            "\nQuantity        : " + UIHelper.FormatQuantity(setting, position.CompleteExecQty) +
                            "\nAvg Price       : " + UIHelper.FormatPrice(setting, Convert.ToDecimal(position.AvgPrice)) +
                            "\nAccount         : " + (StaticData.Instance.CmbAccounts.Contains(position.Account) ? StaticData.Instance.CmbAccounts[position.Account].GetValueOrDefault("Name", "") : "") +
                            "\n";

                if (position.IsOptionTrade)
                {
                    MsgDes += "Option Desc  : " + position.OptionDesc + "\n";
                }

            }
            return "Are you sure you want to " +
                (MsgText) + (MsgDes);

        }

        public static string GetLocateSummary(LocateDetails order)
        {
            // Quantity comes from CumQty and the offer from OfferPx, both printed with their
            // default ToString.
            string msgText = "Are you sure you want to Locate\n\nSymbol\t   : " + order.Symbol +
                                           "\nQuantity\t   : " + order.CumQty.ToString() +
                                           "\nOffer\t   : " + order.OfferPx.ToString() + "\n";

            return msgText;
        }
        #endregion End

        public static string ValidateQuoteFeildsAndFillData(ref IDictionary<string, object> dataDict, PropertyDescriptorCollection properties, object sourceObject, bool bLocate)
        {
            // The same check-and-fill pattern as ValidateFeildsAndFillData, reduced to the fields
            // a quote or locate request needs.
            StringBuilder bufMsgValidation = new StringBuilder(string.Empty);
            foreach (PropertyDescriptor property in properties)
            {
                object propValue = property.GetValue(sourceObject);
                switch (property.Name)
                {
                    case "Side":
                        if (propValue == null) bufMsgValidation.Append("Invalid Side Selected!\r");
                        break;
                    case "OrderQty":
                        // Quantity must be a whole multiple of 100, and for locates it must also
                        // be above zero. For example, 250 leaves a remainder of 50 and fails, 300
                        // passes, and 0 passes only when bLocate is false.
                        if ((bLocate && (long)propValue <= 0) || (long)propValue % 100 > 0) bufMsgValidation.Append("Invalid Quantity Provided! Quantity should be in 100 lots.\r");
                        break;
                    case "Symbol":
                        if (string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Symbol Not Provided!\r");
                        break;
                    case "Account":
                        if (string.IsNullOrEmpty(propValue as string)) bufMsgValidation.Append("Account Not Selected!\r");
                        break;
                }
                // Values are stored whether or not they passed, as in the order validator.
                dataDict[property.Name] = propValue;
            }
            return bufMsgValidation.ToString();
        }


        #region Position Methods
        public static string ValidatePositionFeilds(ref Position position)
        {
            // Checks a manually entered position and returns the concatenated messages; the
            // position passed by ref is only read.
            string bufMsgValidation = String.Empty;
            if (string.IsNullOrEmpty(position.Symbol)) bufMsgValidation += "Symbol Not Provided!\r";
            if (string.IsNullOrEmpty(position.Account)) bufMsgValidation += "Account Not Provided!\r";
            if (string.IsNullOrEmpty(position.AvgPrice.ToString())) bufMsgValidation += "Avg Price Not Provided!\r";
            if (position.AvgPrice <= 0) bufMsgValidation += "Invalid price!\r";
            // A zero quantity counts as not provided.
            if (position.CompleteExecQty == 0 || string.IsNullOrEmpty(position.CompleteExecQty.ToString())) bufMsgValidation += "Quantity Not Provided!\r";
            if (string.IsNullOrEmpty(position.PositionString)) bufMsgValidation += "Position Not Provided!\r";

            if (position.IsOptionTrade && string.IsNullOrEmpty(position.OptionSymbol))
                bufMsgValidation += "Ticker Symbol Not Provided!\r";

            if (position.IsOptionTrade && position.StrikePrice <= 0)
                bufMsgValidation += "Invalid Strike Price Provided!\r";
            // Option positions also need a ticker, a positive strike, a parseable expiry of today
            // or later, and a put/call code that CmbPutCall permits.
            if (position.IsOptionTrade)
            {
                if (string.IsNullOrEmpty(position.ExpiryDate) || !IsDateAllowed(Convert.ToDateTime(position.ExpiryDate)))
                    bufMsgValidation += "Invalid Expiry Date!\r";
            }

            if (position.IsOptionTrade)
            {
                // PutOrCall is numeric here. Zero means unset; any other value is cast to a char,
                // and that one-character string is looked up in CmbPutCall.
                if (position.PutOrCall == 0)
                    bufMsgValidation += "Put/Call Not Provided!\r";
                else if (!StaticData.Instance.CmbPutCall.Contains(((char)position.PutOrCall).ToString()))
                {
                    bufMsgValidation += "You are not permitted for the Put/Call\r";
                }
            }

            return bufMsgValidation;
        }
        #endregion

        #region FillData
        /// <summary>
        /// Copies every property value into the dictionary without validation, overwriting keys
        /// that already exist.
        /// </summary>
        public static void FillData(ref IDictionary<string, object> dataDict, PropertyDescriptorCollection properties, object sourceObject)
        {
            foreach (PropertyDescriptor property in properties)
            {
                object propValue = property.GetValue(sourceObject);
                dataDict[property.Name] = propValue;
            }
        }


        #endregion

        #region Process Response from Server
        public static ServerResponse ProcessServerResponse(string stResponse)
        {
            // Builds a ServerResponse by reading numbered fields from the dictionary that
            // ParseMessage returns.
            ServerResponse svReply = new ServerResponse();
            Dictionary<string, string> keyValuePairs = ParseMessage(stResponse);
            string stValue = "";
            // Fields are looked up by the decimal text of the enum value. A missing reply type or
            // operation becomes the NONE value rather than an error.
            if (getField(keyValuePairs, (int)ENServerReplyFields.SERVER_REPLY_TYPE, ref stValue))
                svReply.ReplyType = (ENServerReplyType)Convert.ToInt32(stValue);
            else
                svReply.ReplyType = ENServerReplyType.SERVER_REPLY_NONE;

            if (getField(keyValuePairs, (int)ENServerReplyFields.SERVER_REPLY_ON_OPERATION, ref stValue))
                svReply.Operation = (ENServerReplyOperations)Convert.ToInt32(stValue);
            else
                svReply.Operation = ENServerReplyOperations.OPERATION_NONE;

            // When no message field is present, the whole raw reply becomes the message, so
            // replies that are not key/value text still reach the caller.
            if (getField(keyValuePairs, (int)ENServerReplyFields.SERVER_REPLY_MESSAGE, ref stValue))
                svReply.Message = stValue;
            else
                svReply.Message = stResponse;

            // ExtraParamsAvailable tells callers whether ExtraParams was set; ExtraParams is left
            // untouched when the field is absent.
            if (getField(keyValuePairs, (int)ENServerReplyFields.SERVER_REPLY_EXTRA_PARAMS, ref stValue))
            {
                svReply.ExtraParamsAvailable = true;
                svReply.ExtraParams = stValue;
            }
            else
            {
                svReply.ExtraParamsAvailable = false;
            }

            return svReply;
        }

        public static bool getField(Dictionary<string, string> keyValuePairs, int serverReplyType, ref string stValue)
        {
            // The field number is turned into text to match the parsed keys. stValue changes only
            // when the key exists, so callers must check the returned flag before using it.
            if (!keyValuePairs.ContainsKey(serverReplyType.ToString()))
            {
                return false;
            }
            stValue = keyValuePairs[serverReplyType.ToString()];
            return true;
        }

        public static Dictionary<string, string> ParseMessage(string stResponse, string KeyValueSeparator = "=", string ItemSeparator = "|")
        {

            Dictionary<string, string> d = new Dictionary<string, string>();
            // Pattern for repeated key/value items, each ending in the item separator or at the
            // end of the text. Keys and values may be wrapped in single or double quotes, and both
            // separators are regex-escaped so that any characters can serve.
            var pattern = String.Format(@"(?:(?:(?:(?:([""'])(?<Key>(?:(?=(\\?))\2.)*?)\1)|(?<Key>[^""{0}{1}]*))({0})(?:(?:([""'])(?<Value>(?:(?=(\\?))\5.)*?)\4)|(?<Value>[^""{1}]*)))({1}|$))+", Regex.Escape(KeyValueSeparator), Regex.Escape(ItemSeparator));
            // Only the first match is used; its Key and Value groups hold one capture per item, so
            // "1=A|2=B" yields key captures 1, 2 and value captures A, B.
            var m = (new Regex(pattern, RegexOptions.Compiled)).Match(stResponse);
            // Unequal capture counts mean the items cannot be paired, and an empty dictionary is
            // returned.
            if (m.Groups["Key"].Captures.Count != m.Groups["Value"].Captures.Count)
                return d;

            var kvpKeys = m.Groups["Key"].Captures;
            var kvpValues = m.Groups["Value"].Captures;

            // Keys and values are paired by position, and a repeated key keeps its last value:
            // "1=A|1=B" maps 1 to B.
            foreach (var kvp in Enumerable.Range(0, kvpKeys.Count).Select(i => new KeyValuePair<string, string>(kvpKeys[i].Value, kvpValues[i].Value)))
            {
                if (!d.ContainsKey(kvp.Key))
                    d.Add(kvp.Key, kvp.Value);
                else
                    d[kvp.Key] = kvp.Value;
            }
            return d;
        }
        #endregion

        #region Process Dispatcher

        public static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            bool exceptionHandled = false;
            // The thread name is taken only when the sender is a Dispatcher; any other sender
            // gives null and goes to the logging branch.
            string threadName = (sender as Dispatcher)?.Thread.Name;

            // Reopen window and close previous one on occurring exception. Catch responses in Thread context.
            if (ExceptionManager.Instance.IsReOpenWindowOnException && !string.IsNullOrEmpty(threadName))
            {
                // The exception manager decides whether the exception counts as handled; only
                // named dispatcher threads take this path.
                exceptionHandled = ExceptionManager.Instance.HandleException(ExceptionType.Dispatcher_UnhandledException, threadName, e.Exception.ToString());
            }
            else // Log the exception.
            {
                var _logger = NLog.LogManager.GetLogger("ClientUILogger");
                // The sender is identified by a window's string Tag when it has one, otherwise by
                // the sender's type name; then the exception itself is logged as an error.
                if (sender is Window window && window.Tag is string strTag)
                {
                    _logger.Info("{Class} : {Method}, Window: {strTag} raised an exception.", nameof(UIHelper), nameof(Dispatcher_UnhandledException), strTag);
                }
                else
                {
                    _logger.Info("{Class} : {Method}, Window: {Sender} raised an exception.", nameof(UIHelper), nameof(Dispatcher_UnhandledException), sender.GetType().Name);
                }
                _logger.Error(e.Exception, e.Exception.Message);
            }

            // Handled stays false after logging, which lets WPF's default processing of the
            // unhandled exception continue.
            e.Handled = exceptionHandled;
        }

        #endregion

        #region Plugin Ticket Methods
        internal static void FillData(ref IDictionary<string, object> dataDict, PropertyDescriptorCollection propertyDescriptorCollection, Order sourceObject)
        {
            // Overload for Order sources with the same copy-everything behaviour as the public
            // FillData.
            foreach (PropertyDescriptor property in propertyDescriptorCollection)
            {
                object propValue = property.GetValue(sourceObject);
                dataDict[property.Name] = propValue;
            }
        }


        /// <summary>
        /// Updates the Position Data
        /// </summary>
        /// <param name="position">position to be updated</param>
        public static void UpdatePosition(ref Position position)
        {
            // Only positions without an ID, meaning new entries, are filled in; positions that
            // already have an ID are left as they are.
            if (string.IsNullOrEmpty(position.ID))
            {
                position.SymbolWithoutSfx = position.Symbol;
                if (!string.IsNullOrEmpty(position.Account)
                    && StaticData.Instance.CmbAccounts.Contains(position.Account))
                {
                    // BoothID comes from the account's Booth attribute, defaulting to StaticData's
                    // BoothID. The whitespace check below also catches an account whose Booth is
                    // blank.
                    position.BoothID = StaticData.Instance.CmbAccounts[position.Account].GetValueOrDefault<string>("Booth", StaticData.Instance.BoothID);
                }
                if (string.IsNullOrWhiteSpace(position.BoothID))
                {
                    position.BoothID = StaticData.Instance.BoothID;
                }
                // ClientID is set only when Account is a known CmbAccounts key.
                if (!string.IsNullOrEmpty(position.Account) && StaticData.Instance.CmbAccounts.Contains(position.Account))
                    position.ClientID = StaticData.Instance.CmbAccounts[position.Account].GetValue<string>("Name");

            }
        }

        /// <summary>
        /// Gets the current position for the given symbol and account
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="accountID"></param>
        /// <returns>position if key exists, else null</returns>
        public static Position GetPosition(string symbol, string accountID)
        {
            // A null key (missing or unknown symbol or account) returns null. Otherwise an empty
            // Position is returned when there is no provider or no cached entry for the key.
            string positionKey = GetPositionKey(symbol, accountID);
            if (positionKey == null) return null;

            Position position = new Position();
            // Sets PositionParameter as a side effect; both the cache lookup and the unsubscribe
            // below rely on it.
            IStreamableDataProvider<QueryDetail> provider = GetPositionDataProvider();
            if (provider != null)
            {
                var lookup = provider.GetData<IObservableCache<Position, string>>(PositionParameter.QueryObject).Lookup(positionKey);
                if (lookup.HasValue)
                    position = lookup.Value;
            }
            // Every lookup ends by unsubscribing the position query, so each call subscribes and
            // releases on its own.
            UnsubscribePosition();
            return position;
        }

        public static void UnsubscribePosition()
        {
            // There is nothing to release before any position query has been built.
            if (PositionParameter == null) return;

            // Builds an unsubscribe request for the stored query type and sends it to the provider
            // named in that request; a missing provider is skipped.
            QueryRequest unsubscribeRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)PositionParameter.QueryType, "");
            IStreamableDataProvider<QueryDetail> provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(unsubscribeRequest.QueryObject.InnerQuery.Provider);
            provider?.UnSubscribe(unsubscribeRequest.QueryObject.InnerQuery.QueryObject);
        }

        public static IObservableCache<Position, string> GetPositionObservable(string symbol, string accountID)
        {
            string Key = GetPositionKey(symbol, accountID);
            if (Key == null) return null;

            IObservableCache<Position, string> positionCache = null;
            IStreamableDataProvider<QueryDetail> provider = GetPositionDataProvider();
            if (provider != null)
            {
                // Returns a live cache filtered to the one position key. Unlike GetPosition, this
                // path does not call UnsubscribePosition.
                positionCache = provider.GetData<IObservableCache<Position, string>>(PositionParameter.QueryObject)
                                        .Connect()
                                        .Filter(trade => trade.ID == Key)
                                        .AsObservableCache();
            }
            return positionCache;
        }

        private static IStreamableDataProvider<QueryDetail> GetPositionDataProvider()
        {
            // Refreshes the shared PositionParameter from a continuous EquityPositions query, then
            // resolves the provider named in it.
            PositionParameter = GetPositionParameter();
            return GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(PositionParameter.Provider);
        }

        private static QueryRequest GetPositionParameter()
        {
            return QueryGenerator.Instance.GetContinousQueryRequest(QueryType.EquityPositions).QueryObject.InnerQuery;
        }

        /// <summary>
        /// Gives position key from given symbol, account
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="accountID"></param>
        /// <returns>key if account exists, else null</returns>
        private static string GetPositionKey(string symbol, string accountID)
        {
            bool IsBoxVsShort = false;
            // The key is booth-symbol-account, with -LONG appended for accounts flagged
            // IsBoxvsShort: booth B1, symbol XYZ and account value A1 give "B1-XYZ-A1" or
            // "B1-XYZ-A1-LONG". Null is returned when any part is missing.
            if (string.IsNullOrEmpty(symbol) || string.IsNullOrEmpty(accountID)) return null;

            if (!StaticData.Instance.CmbAccounts.Contains(accountID)) return null;

            string account = GetPositionAccount(accountID, out IsBoxVsShort);
            // Booth falls back to StaticData's BoothID when the account has none.
            string booth = StaticData.Instance.CmbAccounts[accountID].GetValueOrDefault<string>("Booth", StaticData.Instance.BoothID);
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(booth)) return null;

            return IsBoxVsShort ? $"{booth}-{symbol}-{account}-LONG" : $"{booth}-{symbol}-{account}";
        }

        private static string GetPositionAccount(string accountID, out bool IsBoxVsShort)
        {
            // The key uses the account's Value attribute, not the ID passed in.
            string account = StaticData.Instance.CmbAccounts[accountID].GetValueOrDefault<string>("Value");
            IsBoxVsShort = StaticData.Instance.CmbAccounts[accountID].GetValueOrDefault<bool>("IsBoxvsShort");
            return account;
        }
        #endregion  

        /// <summary>
        /// Checks if the required amount is available in the position and returns the status
        /// </summary>
        /// <param name="OrderInfo">Order that needs to be sent to server</param>
        /// <param name="ExecutedQty">Qty already executed for the order</param>
        /// <param name="messageBoxService">MessageBoxService to show the messages</param>
        /// <param name="IsCreate">Specifies if the order or being created or modified</param>
        public static bool CheckSellLongOnOrder(BindableOEMessage OrderInfo, decimal ExecutedQty, ICustomMessageBoxService messageBoxService, bool IsCreate)
        {
            // Only sell orders are checked; every other side returns true at once.
            if (OrderInfo.Side == OrderSide.Sell)
            {
                Position pos = GetPosition(OrderInfo.Symbol, OrderInfo.Account);
                // A null result (unknown symbol or account) is treated as a position with no
                // quantity.
                if (pos == null) pos = new Position();
                // A create compares the full quantity, a modify only the part not yet executed:
                // 500 ordered with 200 executed needs 300 held.
                decimal quantity = IsCreate ? OrderInfo.CompleteQty : OrderInfo.CompleteQty - ExecutedQty;
                string stMsg = IsCreate ? "create" : "modify";
                // DVP accounts skip both checks. Each failure shows an error box and returns
                // false, so callers only need the returned flag.
                if (pos.CompleteExecQty <= 0 && !IsDVPAccount(OrderInfo.Account))
                {
                    messageBoxService.ShowMessage("No Long Position to " + stMsg + " a sell order.", "Sell Order", MessageButton.OK, MessageIcon.Error);
                    return false;
                }
                if (pos.CompleteExecQty < quantity && !IsDVPAccount(OrderInfo.Account))
                {
                    messageBoxService.ShowMessage($"Cannot {stMsg} sell order of quantity more than {pos.CompleteExecQty}.", "Error", MessageButton.OK, MessageIcon.Error);
                    return false;
                }
            }
            return true;
        }

        public static string GetAccounsFromStaticData()
        {
            // Builds an IN clause over every known account value, for example " ( Account IN (
            // 'A1', 'A2' ) )"; with no accounts it returns an empty string.
            string accounts = "";
            if (StaticData.Instance.CmbAccounts.Count > 0)
            {
                accounts += " ( Account IN ( ";
                foreach (dynamic account in StaticData.Instance.CmbAccounts)
                {
                    accounts += string.Format(" '{0}',", EscapeFilterValue((object)account.Value));
                }
                // Drops the comma left after the last account.
                accounts = accounts.TrimEnd(',');
                accounts += " ) )";
            }
            return accounts;
        }
        public static string GetFilterQueryForPagination(string Symbol, List<object> Account, List<object> OrdType = null, List<object> Destination = null, List<object> BoothID = null)
        {
            // Joins the symbol, account and optional order type, destination and booth conditions
            // with AND, with each value's quotes doubled by EscapeFilterValue. For symbol "ABC.X"
            // and account A1, the text holds SYMBOLWITHOUTSFX ABC, SYMBOLSFX X and ACCOUNT A1
            // clauses.
            string Filter = "";
            string SymbolWithoutSfx = Symbol;
            string SymbolSfx = "";
            if (!string.IsNullOrEmpty(Symbol))
                GetSymbolWithOrWithoutSfx(Symbol, out SymbolWithoutSfx, out SymbolSfx);
            if (!string.IsNullOrEmpty(SymbolWithoutSfx))
            {
                Filter += "( (SYMBOLWITHOUTSFX IN ('" + EscapeFilterValue(SymbolWithoutSfx) + "') ) ";
                if (!string.IsNullOrEmpty(SymbolSfx))
                    Filter += " AND (SYMBOLSFX IN ('" + EscapeFilterValue(SymbolSfx) + "') ) ";
                Filter += " ) ";
            }
            // An explicit account list takes priority; when none is given, every account from
            // StaticData is used instead.
            if (Account != null && Account.Count > 0)
            {
                if (!string.IsNullOrEmpty(Symbol))
                    Filter += " AND ";
                Filter += " (ACCOUNT IN ('" + string.Join("','", Account.Select(EscapeFilterValue)) + "') ) ";
            }
            else
            {
                if (!string.IsNullOrEmpty(Symbol))
                    Filter += " AND ";
                Filter += GetAccounsFromStaticData();
            }

            if (OrdType != null && OrdType.Count > 0)
                Filter += " AND (ORDTYPE IN ('" + string.Join("','", OrdType.Select(EscapeFilterValue)) + "') ) ";
            if (Destination != null && Destination.Count > 0)
                Filter += " AND (DESTINATION IN ('" + string.Join("','", Destination.Select(EscapeFilterValue)) + "') ) ";
            if (BoothID != null && BoothID.Count > 0)
                Filter += " AND (BoothID IN ('" + string.Join("','", BoothID.Select(EscapeFilterValue)) + "') ) ";
            return Filter;
        }

        private static string EscapeFilterValue(object value)
        {
            // Doubles each single quote so the value stays inside its quoted literal, for example
            // a'b becomes a''b; a null value stays null.
            return value?.ToString().Replace("'", "''");
        }


        private static void GetSymbolWithOrWithoutSfx(string symbol, out string SymbolWithoutSfx, out string SymbolSfx)
        {
            // Splits at the first dot only: "ABC.X.Y" gives "ABC" and "X.Y". Without a dot the
            // suffix is empty.
            int index = symbol.IndexOf('.');
            if (index != -1)
            {
                SymbolWithoutSfx = symbol.Substring(0, index);
                SymbolSfx = symbol.Substring(index + 1);
            }
            else
            {
                SymbolWithoutSfx = symbol;
                SymbolSfx = "";
            }
        }

        /// <summary>
            /// Updates the foreground color according to given background color
            /// </summary>
            /// <param name="background">background color for which foreground should be chosen</param>
            /// <returns>Returns solid color brush</returns>
        public static SolidColorBrush UpdateForegroundColorAccordingToBackgroundColor(string background)
        {
            // Brightness of 127 or lower gets white text and anything brighter gets black.
            // ConvertFromString throws on text it cannot read as a color.
            if (Brightness((Color)ColorConverter.ConvertFromString(background)) <= 127)
                return Brushes.White;
            else
                return Brushes.Black;
        }

        private static int Brightness(Color c)
        {
            // Weighted brightness from 0 to 255: white gives 255, and pure blue gives about 66, so
            // blue picks white text.
            return (int)Math.Sqrt(c.R * c.R * .241 + c.G * c.G * .691 + c.B * c.B * .068);
        }
        public static string FlattenHashSetToString(HashSet<string> hashSet)
        {
            StringBuilder sb = new StringBuilder();
            // Items are joined with no separator, in the set's enumeration order.
            foreach (string str in hashSet)
            {
                sb.Append(str);
            }
            return sb.ToString();
        }
        public static DateTime GetNextWorkingDay(DateTime currentDay,List<MarketHoliday> holidays)
        {
            DateTime nextDay =  currentDay;
            // Steps forward a day at a time, skipping Saturdays, Sundays and any date equal to a
            // holiday_dt, so starting on a Friday with no holidays returns the next Monday. The
            // holiday match is exact, so holiday values must carry the same time part as
            // currentDay.
            while (true)
            {
                nextDay = nextDay.AddDays(1);
                if (nextDay.DayOfWeek == DayOfWeek.Saturday || nextDay.DayOfWeek == DayOfWeek.Sunday)
                    continue;

                if ( !( holidays.Select(j => j.holiday_dt).Contains(nextDay) ) )
                    break;
            }
            return nextDay;
        }
        public static bool GetNextExpiryDay(DateTime currentDay, List<OptionChainData> completeData, out DateTime nextDay)
        {
            nextDay = currentDay;
            // completeData must not be empty, since Max throws on an empty sequence.
            var allExpiry = completeData.Select(x => x.Expiry).Distinct();
            do
            {
                // Moves forward one day at a time until it reaches a day present among the
                // expiries and returns true. If the day being tested has passed the latest expiry,
                // it returns false. The start day itself is never returned, only a later one.
                var maxDT = allExpiry.Max();

                if (maxDT < nextDay)
                    return false;
                nextDay = nextDay.AddDays(1);

            } while ( !(allExpiry.Contains(nextDay)) );
            return true;
        }
        public static bool IsPut(this string putOrCall)
        {
            if (string.IsNullOrEmpty(putOrCall))
                return false;
            // Accepts "put" in any case with surrounding spaces, or the exact code "0".
            return  (putOrCall.Trim().ToLower() == "put" || putOrCall == "0");
        }
        public static bool IsCall(string putOrCall)
        {
            if (string.IsNullOrEmpty(putOrCall))
                return false;
            // Accepts "call" in any case with surrounding spaces, or the exact code "1".
            return (putOrCall.Trim().ToLower() == "call" || putOrCall == "1");
        }
        public static bool IsBuyOptionSide(this string sideOpenClose)
        {
            if (string.IsNullOrEmpty(sideOpenClose))
                return false;
            // Matches BO, 1O or 1C; the first two are compared after trimming and 1C must match
            // exactly.
            return (sideOpenClose.Trim() == "BO" || sideOpenClose.Trim() == "1O" || sideOpenClose == "1C");
        }
        public static bool IsSellOptionSide(this string sideOpenClose)
        {
            if (string.IsNullOrEmpty(sideOpenClose))
                return false;
            // Matches SO, 2O or 2C; the first two are compared after trimming and 2C must match
            // exactly.
            return (sideOpenClose.Trim() == "SO" || sideOpenClose.Trim() == "2O" || sideOpenClose == "2C");
        }
        public static bool IsBuyEquitySide(string side)
        {
            if (string.IsNullOrEmpty(side))
                return false;
            // Matches the OrderSide.Buy code or the word buy in any case, ignoring surrounding
            // spaces; the sell and short checks below follow the same rule.
            return (side.Trim() == OrderSide.Buy || side.Trim().ToLower() == "buy");
        }
        public static bool IsSellEquitySide(string side)
        {
            if (string.IsNullOrEmpty(side))
                return false;
            return (side.Trim() == OrderSide.Sell || side.Trim().ToLower() == "sell");
        }
        public static bool IsShortEquitySide(string side)
        {
            if (string.IsNullOrEmpty(side))
                return false;
            return (side.Trim() == OrderSide.Short || side.Trim().ToLower() == "short");
        }
    }
}
