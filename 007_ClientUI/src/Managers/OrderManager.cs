/*
 * Turns UI order commands into calls to their handlers and sends confirmed equity orders to the
 * server. PerformAction matches the command string and dispatches to one handler, and the cancel
 * commands share CancelOrder with different order predicates. SendOrder reads its positional
 * arguments, validates the order into a request object, asks the user to confirm, checks selling
 * long, adds an endpoint taken from the booth list and sends the request under the "OrderExec"
 * name. It then turns the server reply into an OrderManagerResponse, showing an error or starting
 * the locate flow where the reply calls for it.
 */
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.ViewModels;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using Client.UI.Windows;
using Client.Providers.Utilities;
using Client.LibBO.Transactional;
using Client.Global.Helper;
using System.Threading;
using Client.Global.Extensions;
using NLog;
using Client.Communication;

namespace Client.UI.Managers
{
    // Design Pattern applied: Concreate Singleton (Thread Safe)
    public partial class OrderManager
    {
        /// <summary>
        /// Holds the single instance behind Instance; it stays null until Instance is first read.
        /// </summary>
        private static OrderManager orderManager;

        public static OrderManager Instance
        {
            get
            {
                if (orderManager == null)
                {
                    lock (_lock)
                    {
                        // Checked again inside the lock so that a thread that waited on the lock
                        // does not create a second instance after another thread has already set
                        // it.
                        if (orderManager == null)
                        {
                            orderManager = new OrderManager();
                        }
                    }
                }
                return orderManager;
            }
        }//end of Instance

        /// <summary>
        /// Returns CommandNotFound both for a null commandInfo and for a command name no case
        /// matches; string switch matching is exact and case-sensitive, so "sendorder" is not
        /// found.
        /// </summary>
        public OrderManagerResponse PerformAction(CommandInfo commandInfo)
        {
            if (commandInfo != null)
            {
                _logger.Info("{Class} : {Method}, Perform action command : {commandInfo.Command}.", nameof(OrderManager), nameof(PerformAction), commandInfo.Command);

                switch (commandInfo.Command)
                {
                    case "SendOrder": return SendOrder(commandInfo);
                    case "SendOptionOrder": return SendOptionOrder(commandInfo);
                    case "SendComplexOrder": return SendComplexOrder(commandInfo);
                    // CancelLastOrder has no handler of its own and gets the same open-order
                    // predicate as CancelOrder; CancelAllFilteredOrdersBuysOrSells below does too.
                    case "CancelLastOrder":
                    case "CancelOrder": return CancelOrder(commandInfo, PredicatesHelper.OpenOrderPredicate);
                    case "ManualCancelOrder": return ManualCancelOrder(commandInfo);
                    // Side-specific cancels combine the open-order predicate with a buy, sell or
                    // short predicate, so CancelOrder receives a narrower filter rather than a
                    // different method.
                    case "CancelBuyOrder": return CancelOrder(commandInfo, x => PredicatesHelper.OpenOrderPredicate(x) && PredicatesHelper.BuyOrderPredicate(x));
                    case "CancelSellOrder": return CancelOrder(commandInfo, x => PredicatesHelper.OpenOrderPredicate(x) && PredicatesHelper.SellOrderPredicate(x));
                    case "CancelShortOrder": return CancelOrder(commandInfo, x => PredicatesHelper.OpenOrderPredicate(x) && PredicatesHelper.ShortOrderPredicate(x));
                    case "ReplaceOrder": return ReplaceOrder(commandInfo);
                    case "ReplaceOptionOrder": return ReplaceOptionOrder(commandInfo);
                    case "ReplaceComplexOrder": return ReplaceComplexOrder(commandInfo);
                    case "RecreateOrder": return RecreateOrder(commandInfo);
                    case "CreateOrderFromHotKey": return CreateOrderFromHotKey(commandInfo);
                    case "CancelAllFilteredOrdersBuysOrSells": return CancelOrder(commandInfo, PredicatesHelper.OpenOrderPredicate);
                    case "SendLocateRequest": return SendLocateRequest(commandInfo);
                    default:
                        _logger.Error("{Class} : {Method}, OrderManager : {commandInfo.Command} command is not find.", nameof(OrderManager), nameof(PerformAction), commandInfo.Command);
                        return OrderManagerResponse.CommandNotFound;
                }
            }
            return OrderManagerResponse.CommandNotFound;
        }//end of PerformAction

        #region "Send Order"
        /// <summary>
        /// The reply is dynamic and may be null or empty, so SendOrder checks both before parsing
        /// it.
        /// </summary>
        dynamic SendOrderToServer(dynamic data) => Helper.SendDatatoServiceProvider("OrderExec", data);

        /// <summary>
        /// Argument slots: 0 is the order and 1 the message service, both required; 2 is the popup
        /// flag, 3 an id for the summary, 4 pre-buy text, 5 and 6 the hedge flag and balance, 7 the
        /// CRD flag. An optional slot with the wrong type leaves its default. PerformAction never
        /// passes bMessageBoxshown, so it stays false there.
        /// </summary>
        OrderManagerResponse SendOrder(CommandInfo commandInfo, bool bMessageBoxshown = false)
        {
            if (commandInfo != null && commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[0] is BindableOEMessage oeMsg)
                {
                    if (commandInfo.Args[1] is ICustomMessageBoxService msgSrv)
                    {
                        var okPopup = true;
                        bool equityHedge = false;
                        decimal equityBalance = 0;
                        dynamic _id = null;
                        bool _isCRD = false;
                        string _Prebuy = "";

                        if (commandInfo.Args.Length >= 3)
                        {
                            if (commandInfo.Args[2] is bool popup)
                            {
                                okPopup = popup;
                            }
                        }

                        if (commandInfo.Args.Length >= 4)
                        {
                            _id = commandInfo.Args[3];
                        }

                        if (commandInfo.Args.Length >= 5)
                        {
                            _Prebuy = commandInfo.Args[4]?.ToString();
                        }

                        if (commandInfo.Args.Length >= 8)
                        {
                            if (commandInfo.Args[7] is bool isCRD)
                            {
                                _isCRD = isCRD;
                            }
                        }

                        // The hedge pair is taken only when both types match: Args[5]=true with
                        // Args[6]=100m sets it, but a boxed int 100 in slot 6 is not a decimal, so
                        // both keep their defaults.
                        if (commandInfo.Args.Length >= 7)
                        {
                            if (commandInfo.Args[5] is bool bUsedAmount)
                            {
                                if (commandInfo.Args[6] is decimal balance)
                                {
                                    equityHedge = bUsedAmount;
                                    equityBalance = balance;
                                }
                            }
                        }

                        IDictionary<string, object> dobjReqOE = new ExpandoObject();
                        // Validation fills dobjReqOE through ref and returns an empty string when
                        // the order is valid; any other text is shown as an error and the method
                        // returns OrderError.
                        var strValidateMessage = UIHelper.ValidateEquityFieldldsAndFillData(ref dobjReqOE, BindableOEMessage.properties, oeMsg, equityHedge, equityBalance, false, false);

                        if (string.IsNullOrEmpty(strValidateMessage))
                        {
                            // For destination "L" the description is fixed as "Away" and ClientID
                            // is the account; otherwise both come from the static lookup tables,
                            // passing the account and destination respectively as the default
                            // values.
                            if (oeMsg.Destination.Equals("L"))
                            {
                                oeMsg.DestinationDesc = "Away";
                                oeMsg.ClientID = oeMsg.Account;
                            }
                            else
                            {
                                oeMsg.DestinationDesc = StaticData.Instance.CmbDestinations[oeMsg.Destination]?.GetValueOrDefault<string>("Name", oeMsg.Account);
                                oeMsg.ClientID = StaticData.Instance.CmbAccounts[oeMsg.Account]?.GetValueOrDefault("Name", oeMsg.Destination);
                            }

                            var summaryMessage = "";

                            var orderMessage = GetOrderSummary(oeMsg, _id, equityHedge, equityBalance);

                            // With pre-buy text, no popup flag and bMessageBoxshown false, the
                            // dialog shows only the pre-buy text after two line breaks; in every
                            // other case it shows the order summary followed by a line break and
                            // the pre-buy text.
                            if (!string.IsNullOrEmpty(_Prebuy) && !bMessageBoxshown && !okPopup)
                            {
                                summaryMessage = "\n\n" + _Prebuy;
                            }
                            else
                            {
                                summaryMessage = orderMessage += "\n" + _Prebuy;
                            }

                            // The dialog is skipped only when the popup flag is false and there is
                            // no pre-buy text; for example popup false with pre-buy "x" still
                            // shows a Yes/No dialog with "\n\nx". Any answer other than Yes
                            // returns OrderNotConfirm.
                            if ((!okPopup && string.IsNullOrEmpty(_Prebuy)) || msgSrv.ShowMessage(summaryMessage, "Order Confirmation", MessageButton.YesNo, MessageIcon.Question) ==
                                           MessageResult.Yes)
                            {
                                // The sell-long check runs after the user confirms, and a failure
                                // returns before any request is built or sent.
                                if (!UIHelper.CheckSellLongOnOrder(oeMsg, 0, msgSrv, true))
                                {
                                    return OrderManagerResponse.OrderSellLongFail;
                                }

                                dynamic dobjRequest = new ExpandoObject();
                                // EndPointName is always set, to the booth's VtID when the booth
                                // is listed and to an empty string otherwise.
                                if (StaticData.Instance.CmbBoothList.Contains(oeMsg.BoothID))
                                {
                                    dobjRequest.EndPointName = StaticData.Instance.CmbBoothList[oeMsg.BoothID]?.GetValueOrDefault("VtID", "");
                                }
                                else
                                {
                                    dobjRequest.EndPointName = "";
                                }

                                dobjRequest.OrderData = dobjReqOE;

                                dynamic objResponse = SendOrderToServer(dobjRequest);

                                // A null or empty reply skips all reply handling and reaches the
                                // OrderSuccessfull return.
                                if (((object)objResponse != null) && (Convert.ToString(objResponse).Length > 0))
                                {
                                    ServerResponse orderResponse = (ServerResponse)UIHelper.ProcessServerResponse(objResponse.ToString());
                                    // An unset reply type counts as an error just like
                                    // SERVER_REPLY_ERROR; for accounts that are not CRD the
                                    // "Locate not available" server text is replaced by a
                                    // permission message.
                                    if (orderResponse.ReplyType == default(ENServerReplyType) || orderResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                    {
                                        if (!_isCRD && orderResponse.Message.Equals("Locate not available for the requested stock."))
                                        {
                                            msgSrv.ShowMessage($"You are not Permitted for Locate Request", "Error", MessageButton.OK, MessageIcon.Error);
                                        }
                                        else
                                        {
                                            msgSrv.ShowMessage($"{orderResponse.Message}", "Error", MessageButton.OK, MessageIcon.Error);
                                        }
                                        return OrderManagerResponse.OrderUnsuccesfull;
                                    }
                                    else
                                    {
                                        // For CRD accounts a locate, locate-quote or
                                        // ETB-validation reply starts the locate dialog and
                                        // request, and the method still ends with
                                        // OrderSuccessfull.
                                        if (_isCRD)
                                        {
                                            if (orderResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE || orderResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE ||
                                                orderResponse.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION)
                                            {
                                                ShowandSendLocateRequest(msgSrv, orderResponse, oeMsg.Symbol, oeMsg.Account, commandInfo, DestinationType.Equity);
                                            }
                                        }
                                        else if (orderResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE || orderResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE ||
                                                 orderResponse.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION)
                                        {
                                            // A locate-related reply for an account that is not
                                            // CRD is reported as a missing locate permission and
                                            // returns OrderNotAllowed.
                                            msgSrv.ShowMessage($"You are not Permitted for Locate Request", "Information", MessageButton.OK, MessageIcon.Information);
                                            return OrderManagerResponse.OrderNotAllowed;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return OrderManagerResponse.OrderNotConfirm;
                            }
                            // Reached when a confirmed order was sent and the reply was neither an
                            // error nor a locate reply for an account that is not CRD.
                            return OrderManagerResponse.OrderSuccessfull;
                        }

                        msgSrv.ShowMessage(strValidateMessage, "Error", MessageButton.OK, MessageIcon.Error);
                        return OrderManagerResponse.OrderError;
                    }
                }
                // Reached when slot 0 is not a BindableOEMessage or slot 1 is not an
                // ICustomMessageBoxService.
                _logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: {BindableOEMessage}, {ICustomMessageBoxService}.", nameof(OrderManager), nameof(SendOrder), nameof(BindableOEMessage), nameof(ICustomMessageBoxService));
                return OrderManagerResponse.InvalidArgument;
            }
            // Reached when commandInfo is null or holds fewer than the two required arguments.
            _logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(SendOrder));
            return OrderManagerResponse.LessArgument;
        }//end of SendOrder 
        #endregion
    }// End of OrderManager
}// End of Namespace
