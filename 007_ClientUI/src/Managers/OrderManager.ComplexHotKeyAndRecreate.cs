/*
 * Turns UI command arguments into order submissions: it validates and sends a multi-leg order to
 * the server, builds a single order from a hot key, recreates orders from a selection, and filters
 * orders by a predicate. Each entry point reads a CommandInfo whose Args array is positional, and
 * type checks on each slot decide between going on and returning an OrderManagerResponse code. The
 * hot-key and recreate paths don't send anything themselves. They build a new CommandInfo and pass
 * it to PerformAction, so its argument order must match what the target command reads by index.
 */
using Client.Global.Extensions;
using Client.Global.Utilities;
using Client.LibBO.Transactional;
using Client.MktLibBO;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Settings;
using Client.UI.Utilities;
using DevExpress.Mvvm;
using DynamicData.Kernel;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using DataGrid = DevExpress.Xpf.Grid.GridControl;
namespace Client.UI.Managers
{
    public partial class OrderManager
    {
        /// <summary>
        /// Validates a complex (multi-leg) order, asks the user to confirm, posts it to the server
        /// and handles a locate reply. Args are positional: [0] order message, [1] legs, [2]
        /// message box service, then optional [3] enforcement flag, [4] summary object, [5]
        /// pre-submit check text and [6] locate permission. RecreateOrder builds its
        /// SendComplexOrder command in exactly this order. bMessageBoxshown only affects which text
        /// goes into the confirmation dialog.
        /// </summary>
        private OrderManagerResponse SendComplexOrder(CommandInfo commandInfo, bool bMessageBoxshown = false)
        {
            // At least three arguments must be present before any slot is read. Fewer, or a null
            // command, returns LessArgument. A wrong type in any of the first three slots falls
            // through to InvalidArgument.
            if (commandInfo != null && commandInfo.Args.Length >= 3)
            {
                if (commandInfo.Args[0] is BindableOEMessage posMsg)
                {
                    if (commandInfo.Args[1] is IEnumerable<ComplexLegData> legData)
                    {
                        if (commandInfo.Args[2] is ICustomMessageBoxService mbs)
                        {
                            // Becomes true if any leg is an equity leg. It gates the
                            // locate-permission check after the server replies.
                            var containsFatFingerDataInLegData = false;
                            // Defaults to true when Args[3] is missing or not a bool. Together
                            // with an empty pre-submit text, false is what lets the confirmation
                            // dialog be skipped.
                            var isEnforced = true;
                            object orderSummary = default;

                            if (commandInfo.Args.Length >= 4)
                            {
                                if (commandInfo.Args[3] is bool temp)
                                {
                                    isEnforced = temp;
                                }
                            }

                            if (commandInfo.Args.Length >= 5)
                            {
                                orderSummary = commandInfo.Args[4];
                            }

                            //fat finger order args
                            string preSubmitCheckResponse = "";
                            // A null Args[5] makes preSubmitCheckResponse null. Both places that
                            // later read it use string.IsNullOrEmpty, so null and "" behave the
                            // same.
                            if (commandInfo.Args.Length >= 6)
                            {
                                preSubmitCheckResponse = commandInfo.Args[5]?.ToString();
                            }
                            // Passed by ref so ValidateFeildsAndFillData can fill it with the
                            // order fields. The same dictionary is later sent as OrderData, so the
                            // server payload is whatever validation put into it.
                            IDictionary<string, object> propDict = new ExpandoObject();
                            string strCheckResult = UIHelper.ValidateFeildsAndFillData(ref propDict, BindableOEMessage.properties, posMsg, IsComplexOrder: true);

                            string strLegCheckResult = "";

                            // A HashSet is used so the same error message from several legs is
                            // reported only once in the flattened error text.
                            var lstLegErrors = new HashSet<string>();

                            foreach (var leg in legData)
                            {
                                lstLegErrors.AddRange(UIHelper.ValidateComplexFields(ComplexLegData.properties, leg, posMsg.Account, leg.IsEquityLeg));

                                if (leg.IsEquityLeg)
                                {
                                    containsFatFingerDataInLegData = true;
                                }
                            }

                            strLegCheckResult = UIHelper.FlattenHashSetToString(lstLegErrors);

                            // Sending goes ahead only when both the order-level and the leg-level
                            // checks return empty text. Otherwise both texts are shown together
                            // and OrderError is returned.
                            if (string.IsNullOrEmpty(strCheckResult) && string.IsNullOrEmpty(strLegCheckResult))
                            {
                                // Fills the display fields from the static destination and account
                                // tables. If the lookup yields null, the property is set to null.
                                posMsg.DestinationDesc = StaticData.Instance.CmbDestinations[posMsg.Destination]?.GetValueOrDefault("Name", posMsg.Account);
                                posMsg.ClientID = StaticData.Instance.CmbAccounts[posMsg.Account]?.GetValueOrDefault("Name", posMsg.Destination);

                                string msgBoxMsg = "";
                                string postMessage = GetOrderSummary(posMsg, orderSummary, false, 0, legData);

                                // Example: isEnforced=false, bMessageBoxshown=false, pre-submit
                                // text "X" gives a dialog text of "\n\nX" with no order summary.
                                // In every other case the dialog shows the summary followed by
                                // "\n" and the pre-submit text.
                                if (!string.IsNullOrEmpty(preSubmitCheckResponse) && !bMessageBoxshown && !isEnforced)
                                {
                                    msgBoxMsg = "\n\n" + preSubmitCheckResponse;
                                }
                                else
                                {
                                    msgBoxMsg = postMessage += "\n" + preSubmitCheckResponse;
                                }

                                // && binds tighter than ||. When the order is not enforced and
                                // there is no pre-submit text, the dialog is never shown and the
                                // order is sent straight away. Otherwise the user's Yes decides,
                                // and any other answer returns OrderNotConfirm.
                                if ((!isEnforced) && string.IsNullOrEmpty(preSubmitCheckResponse) || mbs.ShowMessage(msgBoxMsg, "Order Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                                {
                                    dynamic sendServerAction = new ExpandoObject();
                                    // The endpoint name comes from the booth table's "VtID" entry
                                    // for the order's booth. If that lookup yields null,
                                    // EndPointName becomes null.
                                    sendServerAction.EndPointName = StaticData.Instance.CmbBoothList[posMsg.BoothID]?.GetValueOrDefault("VtID", "");
                                    sendServerAction.OrderData = propDict;

                                    dynamic response = SendOrderToServer(sendServerAction);

                                    // A null or empty reply skips all reply handling, and the
                                    // method still returns OrderSuccessfull.
                                    if (response != null && response.ToString() != string.Empty)
                                    {
                                        ServerResponse errorResponse = UIHelper.ProcessServerResponse(response.ToString());

                                        // A ReplyType of 0 is handled the same way as an explicit
                                        // error reply: the server message is shown and
                                        // OrderUnsuccesfull is returned.
                                        if (errorResponse.ReplyType == 0 || errorResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                        {
                                            mbs.ShowMessage(errorResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);

                                            return OrderManagerResponse.OrderUnsuccesfull;
                                        }
                                        else
                                        {
                                            // Locate permission is checked only after the server
                                            // has accepted the order, only for orders with an
                                            // equity leg, and only when the reply asks for a
                                            // locate. A false Args[6] then returns
                                            // OrderNotAllowed even though the order was sent.
                                            if (containsFatFingerDataInLegData && commandInfo.Args.Length >= 7 && (errorResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE || errorResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE || errorResponse.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION))
                                            {
                                                if (commandInfo.Args[6] is bool tempLocateAllowed)
                                                {
                                                    if (!tempLocateAllowed)
                                                    {
                                                        mbs.ShowMessage("You are not Permitted for Locate Request", "Information", MessageButton.OK, MessageIcon.Information);
                                                        return OrderManagerResponse.OrderNotAllowed;
                                                    }
                                                }
                                            }

                                            // Reached for any locate, locate-quote or
                                            // ETB-validation reply that passed the permission
                                            // check above. The check is skipped when there is no
                                            // equity leg or Args[6] is missing or not a bool. The
                                            // follow-up request is tagged as a complex
                                            // destination.
                                            if (errorResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE || errorResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE || errorResponse.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION)
                                            {
                                                ShowandSendLocateRequest(mbs, errorResponse, posMsg.Symbol, posMsg.Account, commandInfo, DestinationType.Complex);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    return OrderManagerResponse.OrderNotConfirm;
                                }

                                return OrderManagerResponse.OrderSuccessfull;
                            }
                            else
                            {
                                mbs.ShowMessage(strCheckResult + strLegCheckResult, "Error", MessageButton.OK, MessageIcon.Error);

                                return OrderManagerResponse.OrderError;
                            }

                        }
                    }
                }

                _logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: {BindableOEMessage}, {ICustomMessageBoxService}.", nameof(OrderManager), nameof(SendComplexOrder), nameof(BindableOEMessage), nameof(ICustomMessageBoxService));
                return OrderManagerResponse.InvalidArgument;
            }

            _logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(SendComplexOrder));
            return OrderManagerResponse.LessArgument;
        }

        /// <summary>
        /// Builds a stock order from a hot-key command and passes it on as a "SendOrder" command.
        /// Args: [0] order message, [1] message box service, [2] locate flag. [4] and [5] are
        /// permission bools, and either one being false stops the method before anything is built.
        /// </summary>
        private OrderManagerResponse CreateOrderFromHotKey(CommandInfo commandInfo)
        {
            var bAllowLocate = true;

            // Seven arguments are required here, so the length checks on the two permission slots
            // below always pass once inside this block.
            if (commandInfo != null && commandInfo.Args.Length >= 7)
            {
                if (commandInfo.Args.Length >= 5)
                {
                    if (commandInfo.Args[4] is bool temp)
                    {
                        if (!temp)
                        {
                            return OrderManagerResponse.OrderNotAllowed;
                        }
                    }
                }

                if (commandInfo.Args.Length >= 6)
                {
                    if (commandInfo.Args[5] is bool temp)
                    {
                        if (!temp)
                        {
                            return OrderManagerResponse.OrderNotAllowed;
                        }
                    }
                }

                if (commandInfo.Args[0] is BindableOEMessage posMsg)
                {
                    if (commandInfo.Args[1] is ICustomMessageBoxService mbs)
                    {
                        var tempSettings = Settings.Instance.GeneralSettings;

                        L1Quote quoteData = new L1Quote();

                        string strFatFingerResponse = "";

                        // The message and sub-message tags depend only on whether the order is
                        // fractional. Both tags are overwritten on the passed-in message.
                        if (posMsg.IsFractional)
                        {
                            posMsg.MessageTag = 510;
                            posMsg.SubMessageTag = 573;
                        }
                        else
                        {
                            posMsg.MessageTag = 68;
                            posMsg.SubMessageTag = 0;
                        }

                        if (commandInfo.Args.Length >= 3)
                        {
                            if (commandInfo.Args[2] is bool temp)
                            {
                                bAllowLocate = temp;
                            }
                        }

                        // Fat-finger checks run only for sides other than "1". They use an empty
                        // L1Quote and the current position for the symbol and account. For side
                        // "1" the response stays empty.
                        if (posMsg.Side != "1")
                        {
                            var position = UIHelper.GetPosition(posMsg.Symbol, posMsg.Account);
                            strFatFingerResponse = UIHelper.OrderFatFingerChecks(posMsg, null, quoteData, tempSettings, position, tempSettings.TicketSettings);
                        }

                        CommandInfo c = null;

                        // The SendOrder argument layout here is [0] message, [1] message box, [2]
                        // locate flag, [3] ticket settings, [4] fat-finger text, [5] and [6] null,
                        // [7] the ticket window's locate permission.
                        c = new() { Command = "SendOrder", Args = new object[] { posMsg, mbs, bAllowLocate, Settings.Instance.StockTicketSettings.TicketSettings, strFatFingerResponse, null, null, PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsLocateAllowed") } };

                        PerformAction(c);

                        // OrderSuccessfull only means the SendOrder command was dispatched. The
                        // result of PerformAction is not checked.
                        return OrderManagerResponse.OrderSuccessfull;
                    }
                }

                _logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: OEMessage.", nameof(OrderManager), nameof(CreateOrderFromHotKey));
                return OrderManagerResponse.InvalidArgument;
            }

            _logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(CreateOrderFromHotKey));
            return OrderManagerResponse.LessArgument;
        }

        /// <summary>
        /// Recreates each selected Order as a new order and dispatches it one by one. Args: [0]
        /// selection, [1] message box service, [2] enforcement flag, [3] summary, [4] permission
        /// bool (false stops), [5] bool (true returns NotDefine), [6] locate permission. Non-Order
        /// items in the selection are skipped silently.
        /// </summary>
        private OrderManagerResponse RecreateOrder(CommandInfo commandInfo)
        {
            // Stays false unless Args[6] is a bool, so a missing slot means locate is not allowed
            // on the recreated orders.
            var bAllowLocate = false;

            if (commandInfo != null && commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args.Length >= 5)
                {
                    if (commandInfo.Args[4] is bool temp)
                    {
                        if (!temp)
                        {
                            return OrderManagerResponse.OrderNotAllowed;
                        }
                    }
                }

                if (commandInfo.Args.Length >= 6)
                {
                    if (commandInfo.Args[5] is bool temp)
                    {
                        if (temp)
                        {
                            return OrderManagerResponse.NotDefine;
                        }
                    }
                }

                if (commandInfo.Args.Length >= 7)
                {
                    if (commandInfo.Args[6] is bool tempLocateAllowed)
                    {
                        bAllowLocate = tempLocateAllowed;
                    }
                }

                if (commandInfo.Args[0] is IEnumerable<object> selectedItems)
                {
                    if (commandInfo.Args[1] is ICustomMessageBoxService mbs)
                    {
                        var tempSettings = Settings.Instance.GeneralSettings;

                        L1Quote quoteData = new();

                        // The selection is copied with ToList before the loop, so changes to the
                        // source collection during dispatch don't affect the iteration.
                        foreach (var obj in selectedItems.ToList())
                        {
                            if (obj is Order currOrder)
                            {
                                // Orders with destination "L" are refused with a message. The
                                // order is skipped only when the dialog returns OK; any other
                                // result lets processing go on. The fractional check below follows
                                // the same pattern.
                                if (!string.IsNullOrEmpty(currOrder.Destination) && currOrder.Destination.Equals("L"))
                                {
                                    MessageResult result = mbs.ShowMessage("Away Trade order cannot be recreated", "Restriction", MessageButton.OK, MessageIcon.Error);
                                    if (result == MessageResult.OK)
                                    {
                                        continue;
                                    }
                                }

                                if (currOrder.IsFractional)
                                {
                                    MessageResult result = mbs.ShowMessage("Fractional orders cannot be recreated.", "Restriction", MessageButton.OK, MessageIcon.Error);
                                    if (result == MessageResult.OK)
                                    {
                                        continue;
                                    }
                                }

                                _logger.Info("{Class} : {Method}, Recreate order for order Id : {currOrder.QOrderID}.", nameof(OrderManager), nameof(RecreateOrder), currOrder.QOrderID);

                                string strFatFingerResponse = "";

                                BindableOEMessage oeMessage = new();
                                // The new message is copied from the existing order. The status
                                // text decides whether the copied Text is cleared.
                                oeMessage.LoadFromOrder(currOrder);

                                if (oeMessage.StatusDesc == "Manual Cxl" || oeMessage.StatusDesc == "Rejected")
                                {
                                    oeMessage.Text = string.Empty;
                                }

                                // Recreated orders always get tags 68/0. Fractional orders can't
                                // reach this point.
                                oeMessage.MessageTag = 68;
                                oeMessage.SubMessageTag = 0;

                                object orderSummary = default;
                                var isEnforced = true;

                                if (commandInfo.Args.Length >= 3)
                                {
                                    if (commandInfo.Args[2] is bool temp)
                                    {
                                        isEnforced = temp;
                                    }
                                }

                                if (commandInfo.Args.Length >= 4)
                                {
                                    orderSummary = commandInfo.Args[3];
                                }

                                // Option trades skip the fat-finger check entirely. Other orders
                                // are checked only for sides other than "1", the same as the
                                // hot-key path.
                                if (!currOrder.IsOptionTrade)
                                {
                                    if (currOrder.Side != "1")
                                    {
                                        var position = UIHelper.GetPosition(currOrder.Symbol, currOrder.Account);
                                        strFatFingerResponse = UIHelper.OrderFatFingerChecks(oeMessage, null, quoteData, tempSettings, position, tempSettings.TicketSettings);
                                    }
                                }

                                CommandInfo sendOrderCommand = null;

                                // The complex command's slots line up with what SendComplexOrder
                                // reads: [0] message, [1] legs, [2] message box, [3] isEnforced,
                                // [4] summary, [5] fat-finger text as the pre-submit response, [6]
                                // locate permission.
                                if (oeMessage.IsComplexTrade)
                                {
                                    sendOrderCommand = new() { Command = ENCommandType.SendComplexOrder.ToString(), Args = new object[] { oeMessage, oeMessage.ComplexLegs, mbs, isEnforced, orderSummary, strFatFingerResponse, bAllowLocate } };
                                }
                                else
                                {
                                    // Single-leg orders go to "SendOptionOrder" or "SendOrder",
                                    // depending on the option flag. The locate permission goes in
                                    // slot [7].
                                    sendOrderCommand = new() { Command = (oeMessage.IsOptionTrade) ? "SendOptionOrder" : "SendOrder", Args = new object[] { oeMessage, mbs, isEnforced, orderSummary, strFatFingerResponse, null, null, bAllowLocate } };
                                }

                                PerformAction(sendOrderCommand);
                            }
                        }

                        // Returned after the loop whatever each dispatch did, including when every
                        // item was skipped or the selection was empty.
                        return OrderManagerResponse.OrderSuccessfull;
                    }
                }

                _logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: List of orders.", nameof(OrderManager), nameof(RecreateOrder));
                return OrderManagerResponse.InvalidArgument;
            }

            _logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(RecreateOrder));
            return OrderManagerResponse.LessArgument;
        }

        /// <summary>
        /// Returns a copy of orders without the Order items for which filterPredicate is true.
        /// Items that are not Orders are always kept. The input sequence itself is not modified.
        /// </summary>
        private IEnumerable<object> checkOrderCancellationStates(IEnumerable<object> orders, INotificationService toast, Func<Order, bool> filterPredicate)
        {
            string ordersIgnored = "";

            // Removal happens on a separate list while iterating another copy, which avoids
            // changing a collection that is being enumerated. Remove drops the first matching
            // reference, so duplicates are removed once per matching visit.
            var modifiedList = orders.ToList();
            foreach (var obj in orders.ToList())
            {
                if (obj is Order ord)
                {
                    if (filterPredicate(ord))
                    {
                        ordersIgnored += $" {ord.QOrderID} ,";
                        modifiedList.Remove(obj);
                    }
                }
            }

            return modifiedList;
        }
    }
}
