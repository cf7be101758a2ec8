/*
 * Replaces an existing order from a UI command: the order and a message-box service come in
 * positional command arguments, along with optional flags, notes, a sell-long amount and a quote
 * price. The order's properties are validated and copied into a dynamic dictionary, and the user
 * may be asked to confirm. After a sell-long check, the dictionary gets header tags and is sent to
 * the server with an endpoint name taken from the booth list. The server's reply is parsed: errors
 * are shown in a box, and locate or ETB replies start the locate request flow.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Client.Global.Extensions;
using Client.Global.StaticStores;
using Client.UI.Data;
using Client.UI.Interfaces;
using DevExpress.Mvvm;
using NLog;

namespace Client.UI.Managers
{
    /// <summary>
    /// Command Manager for Orders.
    /// </summary>
    public partial class OrderManager
    {
        #region "Private Methods"

        #region Replace Order
        /// <summary>
        /// Argument slots are 0 order, 1 message box, 2 show-confirmation flag, 3 target order for
        /// the summary, 4 notes, 5 sell-long amount, 6 validate flag, 7 quote price, 8 replace
        /// permission and 9 locate permission; each slot past 1 is read only when the array is long
        /// enough.
        /// </summary>
        private OrderManagerResponse ReplaceOrder(CommandInfo commandInfo)
        {
            // Fewer than two arguments returns LessArgument, before any slot is read.
            if (commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args.Length >= 9)
                {
                    // The permission check applies only when slot 8 holds a bool; any other value
                    // lets the replace go on.
                    if (commandInfo.Args[8] is bool IsPermittedReplaceOrder)
                    {
                        if (!IsPermittedReplaceOrder)
                        {
                            return OrderManagerResponse.OrderNotAllowed;

                        }
                    }
                }

                // When slot 0 is not a BindableOEMessage or slot 1 is not an
                // ICustomMessageBoxService, control falls through to the InvalidArgument return
                // below.
                if (commandInfo.Args[0] is BindableOEMessage order)
                {
                    if (commandInfo.Args[1] is ICustomMessageBoxService MessegeBoxService)
                    {
                        // Orders whose Destination is exactly "L" are refused before any
                        // validation or server call.
                        if (!string.IsNullOrEmpty(order.Destination) && order.Destination.Equals("L"))
                        {
                            _ = MessegeBoxService.ShowMessage("Away Trade order cannot be modified", "Away Trade Order", MessageButton.OK, MessageIcon.Information);
                            return OrderManagerResponse.OrderNotAllowed;
                        }

                        // Defaults used when the optional slots are absent: the confirmation is
                        // shown, validation is off and the quote price is zero.
                        bool IsShowConfirmation = true;
                        bool Isvalidate = false;
                        decimal QuotePrice = decimal.Zero;
                        object targetOrder = null;
                        if (commandInfo.Args.Length >= 3)
                        {
                            if (commandInfo.Args[2] is bool IsShowConfirmationDialog)
                            {
                                IsShowConfirmation = IsShowConfirmationDialog;
                            }
                        }
                        if (commandInfo.Args.Length >= 4)
                        {
                            targetOrder = commandInfo.Args[3];
                        }

                        // Sell-long is read from slot 5 when six or more args are passed.
                        // Otherwise zero is used.
                        long SellLong = 0;
                        if (commandInfo.Args.Length >= 6)
                        {
                            SellLong = Convert.ToInt64(commandInfo.Args[5]);
                        }
                        if (commandInfo.Args.Length >= 8)
                        {
                            // The quote price in slot 7 is read only when slot 6 holds a bool, so
                            // both slots must be present together for validation to take effect.
                            if (commandInfo.Args[6] is bool ValidateFiled)
                            {
                                Isvalidate = ValidateFiled;
                                QuotePrice = Convert.ToDecimal(commandInfo.Args[7]);
                            }
                        }

                        IDictionary<string, object> orderDictionary = new ExpandoObject();
                        // A non-empty returned message means validation failed; an empty one means
                        // orderDictionary has been filled from the order's properties.
                        string message = UIHelper.ValidateFeildsAndFillData(ref orderDictionary,
                                                        PropertyDescriptorStore.GetPropertyDescriptorCollection(order),
                                                        order,
                                                        Isvalidate,
                                                        QuotePrice,
                                                        false,
                                                        false,
                                                        true);
                        string OrderNotes = "";
                        if (commandInfo.Args.Length >= 5)
                        {
                            OrderNotes = commandInfo.Args[4].ToString();
                        }

                        if (string.IsNullOrEmpty(message))
                        {
                            _logger.Info("{Class} : {Method}, Replace order for order Id : {order.QOrderID}.", "OrderManager", "ReplaceOrder", order.QOrderID);
                            string confirmationMessage = string.Empty;
                            string orderSummary = GetOrderSummary(orderDictionary, targetOrder);
                            // With the dialog turned off and notes present, the box shows only the
                            // notes, after two blank lines; in every other case it shows the order
                            // summary followed by a newline and the notes.
                            if (!string.IsNullOrEmpty(OrderNotes) && !IsShowConfirmation)
                            {
                                confirmationMessage = "\n\n" + OrderNotes;
                            }
                            else
                            {
                                confirmationMessage = orderSummary = orderSummary + "\n" + OrderNotes;
                            }

                            // The dialog is skipped only when confirmation is off and there are no
                            // notes; for example, flag false with notes "Check size" still asks
                            // Yes/No with just those notes.
                            if ((!IsShowConfirmation && string.IsNullOrEmpty(OrderNotes)) || MessegeBoxService.ShowMessage(confirmationMessage, "Order Modification Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                            {
                                // The sell-long check runs after confirmation and before anything
                                // is sent, so a refused quantity stops the replace with
                                // OrderSellLongFail.
                                if (!UIHelper.CheckSellLongOnOrder(order, SellLong, MessegeBoxService, false))
                                    return OrderManagerResponse.OrderSellLongFail; // Order Not Cofirm (Sell Long qty not permitted.)

                                // Header tags are added to the same dictionary that carries the
                                // order fields, so they travel together as OrderData.
                                MessageProtocol.GetHeaderTags(ref orderDictionary, "G");
                                dynamic orderData = new ExpandoObject();
                                // A booth ID missing from CmbBoothList gives an empty endpoint
                                // name rather than an exception; a present booth is looked up
                                // under its "VtID" value.
                                if (StaticData.Instance.CmbBoothList.Contains(order.BoothID))
                                {
                                    orderData.EndPointName = StaticData.Instance.CmbBoothList[order.BoothID]?.GetValueOrDefault("VtID", "");
                                }
                                else
                                {
                                    orderData.EndPointName = "";
                                }
                                orderData.OrderData = orderDictionary;
                                var x = SendOrderToServer(orderData);
                                // A null or empty server reply skips all reply handling and still
                                // reaches the success return below.
                                if (x != null && x.ToString() != string.Empty)
                                {
                                    ServerResponse ServerResponseData = UIHelper.ProcessServerResponse(x.ToString());
                                    // A reply type of zero is handled like SERVER_REPLY_ERROR, and
                                    // the server's own message is shown to the user.
                                    if (ServerResponseData.ReplyType == 0 || ServerResponseData.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                    {
                                        _ = MessegeBoxService.ShowMessage(ServerResponseData.Message, "Error", MessageButton.OK, MessageIcon.Error);
                                    }
                                    else
                                    {
                                        // Locate permission is checked only with ten or more
                                        // arguments and only for locate, locate-quote or
                                        // ETB-validation replies; a false flag in slot 9 stops the
                                        // flow before the locate dialog.
                                        if (commandInfo.Args.Length >= 10 && (ServerResponseData.Operation == ENServerReplyOperations.OPERATION_LOCATE || ServerResponseData.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE || ServerResponseData.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION))
                                        {
                                            if (commandInfo.Args[9] is bool IsPermittedLocateOrder)
                                            {
                                                if (!IsPermittedLocateOrder)
                                                {
                                                    _ = MessegeBoxService.ShowMessage("You are not Permitted for Locate Request", "Information", MessageButton.OK, MessageIcon.Information);
                                                    return OrderManagerResponse.OrderError;
                                                }
                                            }
                                        }
                                        if (ServerResponseData.Operation == ENServerReplyOperations.OPERATION_LOCATE || ServerResponseData.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE || ServerResponseData.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION)
                                        {
                                            // The locate request is sent as an equity destination
                                            // with the order's symbol and account, and the whole
                                            // command info is passed through.
                                            ShowandSendLocateRequest(MessegeBoxService, ServerResponseData, order.Symbol, order.Account, commandInfo, DestinationType.Equity);
                                        }
                                    }
                                }
                                return OrderManagerResponse.OrderSuccessfull;
                            }
                            else
                            {
                                // Answering No in the confirmation dialog ends here, without a
                                // sell-long check or server call.
                                return OrderManagerResponse.OrderNotConfirm;
                            }
                        }
                        else
                        {
                            // The validation message is shown as an error and nothing is sent to
                            // the server.
                            _ = MessegeBoxService.ShowMessage(message, "Error", MessageButton.OK, MessageIcon.Error);
                            return OrderManagerResponse.OrderError;
                        }
                    }
                }

                _logger.Error("{Class} : {Method}, Invalid Command Argument received.", "OrderManager", "ReplaceOrder");
                return OrderManagerResponse.InvalidArgument;

            }
            else
            {
                _logger.Error("{Class} : {Method}, Less Command Argument received.", "OrderManager", "ReplaceOrder");
                return OrderManagerResponse.LessArgument;
            }
        }
        #endregion Replace Order

        #endregion
    }
}
