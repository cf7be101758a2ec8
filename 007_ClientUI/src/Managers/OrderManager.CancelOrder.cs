/*
 * Cancels a user's selected orders in two ways, a manual cancel and a regular cancel, both driven
 * by a CommandInfo whose Args array is read by position. The layout is: Args[0] holds the orders,
 * Args[1] the message box service, an optional bool at Args[2] turns the confirmation prompt off,
 * Args[3] holds a notification service (or, for the regular cancel, a label string), and an
 * optional bool at Args[4] can block the action. Each method screens the orders through
 * checkOrderCancellationStates, asks for confirmation, then copies each order into an
 * ExpandoObject and sends it with SendOrderToServer to the endpoint looked up from the order's
 * booth in StaticData.Instance.CmbBoothList.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Client.Communication;
using Client.Global;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.Global.StaticStores;
using Client.Global.Helper;
using Client.LibBO;
using Client.LibBO.Transactional;
using Client.UI.Data;
using Client.UI.Interfaces;
using DevExpress.Mvvm;
using NLog;

namespace Client.UI.Managers
{
    /// <summary>
    /// Singleton class responsible to manage all the order manager (Manual Cancel, Cancel, Bulk Delete) tasks.
    /// </summary>
    public partial class OrderManager
    {
        /// <summary>
        /// Function to process Manual Cancel order.
        /// </summary>
        /// <param name="commandInfo"></param>
        /// <returns></returns>
        private OrderManagerResponse ManualCancelOrder(CommandInfo commandInfo)
        {
            // A null command or fewer than two arguments returns LessArgument; the length checks
            // below guard each optional position before it is read.
            if (commandInfo != null && commandInfo.Args.Length >= 2)
            {
                // Only an explicit false at Args[4] blocks the action; a missing or non-bool value
                // lets it proceed. The check runs before the orders are validated, so a blocked
                // command returns OrderNotAllowed even when the other arguments are invalid.
                if (commandInfo.Args.Length >= 5 && commandInfo.Args[4] is bool enableCancelOrderAction)
                {
                    if (!enableCancelOrderAction)
                    {
                        return OrderManagerResponse.OrderNotAllowed;
                    }
                }

                if (commandInfo.Args[0] is IEnumerable<object> selectedOrders)
                {
                    if (commandInfo.Args[1] is ICustomMessageBoxService messageBoxService)
                    {
                        // If Args[3] is missing or is not an INotificationService, control falls
                        // through to the InvalidArgument return below.
                        if (commandInfo.Args.Length >= 4 && commandInfo.Args[3] is INotificationService notificationService)
                        {
                            var isConfirmationRequired = true;

                            if (commandInfo.Args.Length >= 3 && commandInfo.Args[2] is bool isConfirmationRequiredArg)
                            {
                                isConfirmationRequired = isConfirmationRequiredArg;
                            }

                            // Replaces the selection with only the orders that pass the
                            // manual-cancel state check; the notification service is passed in so
                            // the helper can report the rest.
                            selectedOrders = checkOrderCancellationStates(selectedOrders
                                ,notificationService,PredicatesHelper.ManualCancelOrderPredicate);

                            // When every order is screened out or the user answers No, nothing is
                            // sent, yet the method still returns OrderSuccessfull.
                            if (selectedOrders.Count() > 0)
                            {
                                // If confirmation is required, the ask the confirmation from the user.
                                if (!isConfirmationRequired || messageBoxService.ShowMessage(selectedOrders.ToList().Count > 1 ? 
                                    "Please be aware that Manual Cancel only cancel your orders within ixneVex. You must confirm with your routing destinations that your orders are cancelled.\n\nDo you wish to proceed? "
                                    : "Please be aware that Manual Cancel only cancels your order within ixneVex. You must confirm with your routing destination that your order is cancelled.\n\nDo you wish to proceed? ", "Manual Cancel Confirmation",MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                                {
                                    // ToList takes a snapshot, so the loop walks a fixed list
                                    // rather than re-running the filtered enumerable.
                                    foreach (object selectedOrder in selectedOrders.ToList())
                                    {
                                        if (selectedOrder is Order orderInfo)
                                        {
                                            // Set before FillData so the originating user
                                            // description is among the values copied into
                                            // orderData.
                                            orderInfo.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;
                                            _logger.Info("{Class} : {Method}, Manual Cancel Order for order Id : {QOrderID}.", "OrderManager", "ManualCancelOrder", orderInfo.QOrderID);

                                            dynamic transmitData = new ExpandoObject();

                                            IDictionary<string, object?> orderData = new ExpandoObject();
                                            UIHelper.FillData(ref orderData, PropertyDescriptorStore.GetPropertyDescriptorCollection(orderInfo), orderInfo);
                                            // The header fields are written directly here, whereas
                                            // CancelOrder builds them with
                                            // MessageProtocol.GetHeaderTags.
                                            orderData.AddOrUpdate("MessageTag", (short) 510);
                                            orderData.AddOrUpdate("MsgType", 510);
                                            orderData.AddOrUpdate("SubMessageTag", (short) 572);
                                            orderData.AddOrUpdate("ByteOrder", '\u0001');
                                            orderData.AddOrUpdate("BoothIdent", 'B');

                                            // Orders whose BoothID has no entry in CmbBoothList
                                            // are skipped without a log entry.
                                            if (StaticData.Instance.CmbBoothList.Contains(orderInfo.BoothID))
                                            {
                                                // The endpoint is the booth entry's VtID value, an
                                                // empty string if that key is absent, or null if the
                                                // entry itself is null.
                                                transmitData.EndPointName = StaticData.Instance.CmbBoothList[orderInfo.BoothID]?.GetValueOrDefault("VtID", "");
                                                transmitData.OrderData = orderData;
                                                SendOrderToServer(transmitData);
                                            }
                                        }
                                        else
                                        {
                                            _logger.Error("{Class} : {Method}, Order cannot be cancel Manually.",
                                                "OrderManager", "ManualCancelOrder");
                                        }
                                    }
                                }
                              
                            }
                            // Reached whether orders were sent, declined at the prompt or all
                            // screened out.
                            return OrderManagerResponse.OrderSuccessfull;
                        }
                    }
                }

                // Reached when Args[0] is not a sequence, Args[1] is not the message box service,
                // or (here only) Args[3] is not a notification service.
                _logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: List of orders.", "OrderManager",
                    "ManualCancelOrder");
                return OrderManagerResponse.InvalidArgument;
            }

            _logger.Error("{Class} : {Method}, Less Command Argument received.", "OrderManager", "ManualCancelOrder");
            return OrderManagerResponse.LessArgument;
        }

        /// <summary>
        /// Function to process cancel order functionality of qouteboard.
        /// </summary>
        /// <param name="commandInfo"></param>
        /// <returns></returns>
        internal OrderManagerResponse CancelOrder(CommandInfo commandInfo, Func<Order, bool> filterPredicate)
        {
            if (commandInfo != null && commandInfo.Args.Length >= 2)
            {
                // As in ManualCancelOrder, only an explicit false at Args[4] returns
                // OrderNotAllowed.
                if (commandInfo.Args.Length >= 5 && commandInfo.Args[4] is bool enableCancelOrderAction)
                {
                    if (!enableCancelOrderAction)
                    {
                        return OrderManagerResponse.OrderNotAllowed;
                    }
                }

                if (commandInfo.Args[0] is IEnumerable<object> selectedOrders)
                {
                    if (commandInfo.Args[1] is ICustomMessageBoxService messageBoxService)
                    {
                        var isConfirmationRequired = true;

                        if (commandInfo.Args.Length >= 3 && commandInfo.Args[2] is bool isConfirmationRequiredArg)
                        {
                            isConfirmationRequired = isConfirmationRequiredArg;
                        }

                        string msg = "";
                        // A string at Args[3] becomes the subject of a "cancel all" prompt; for
                        // example "buy orders" gives "Do you want to cancel all buy orders".
                        if (commandInfo.Args.Length >= 4 && commandInfo.Args[3] is string s)
                        {
                            msg = $"Do you want to cancel all {s}";
                        }
                        else
                        {
                            // Singular or plural wording is chosen from the selection count before
                            // any state check, so it counts the orders as originally selected.
                            msg = selectedOrders.ToList().Count > 1
                                ? "Do you want to cancel selected orders ?"
                                : "Do you want to cancel selected order ?";
                        }

                        // The state check runs only when Args[3] is a notification service; when
                        // Args[3] is the label string, the selection is not screened here and
                        // relies on filterPredicate alone.
                        if (commandInfo.Args.Length >= 4 && commandInfo.Args[3] is INotificationService notificationService)
                        {
                            selectedOrders = checkOrderCancellationStates(selectedOrders,notificationService
                                ,PredicatesHelper.CancelOrderPredicate);
                        }

                        // With no orders left, the prompt is skipped and the method still reports
                        // OrderSuccessfull.
                        if (selectedOrders.Count() > 0)
                        {
                            // If confirmation is required, the ask the confirmation from the user.
                            if (!isConfirmationRequired || messageBoxService.ShowMessage(msg, "Cancel Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                            {
                                foreach (object selectedOrder in selectedOrders.ToList())
                                {
                                    // Both conditions must hold; a non-Order item and an Order
                                    // rejected by filterPredicate share the same error log.
                                    if (selectedOrder is Order orderInfo && filterPredicate(orderInfo))
                                    {
                                        // Due to AutoCloseOrder & ManualCancelOrder are newly implemented feature, we have decided to mutate the server.
                                        // However, we already released older version of the application, we are unable to distinguish if the message is coming from cancel order or auto close order or manual cancel order.
                                        // This line added to distinguish the message type a) QBCancelOrder   b) AutoCloseOrder (AutoCloseLimitOrder) c) ManualCancelOrder
                                        orderInfo.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;

                                        _logger.Info("{Class} : {Method}, Cancel {SideDesc} Order for Order Id : {QOrderID}.", "OrderManager", "CancelOrder", orderInfo.SideDesc, orderInfo.QOrderID);

                                        dynamic transmitData = new ExpandoObject();

                                        IDictionary<string, object?> orderData = new ExpandoObject();
                                        UIHelper.FillData(ref orderData, PropertyDescriptorStore.GetPropertyDescriptorCollection(orderInfo), orderInfo);
                                        // Fills the message header tags for message type "F" into
                                        // orderData before it is sent.
                                        MessageProtocol.GetHeaderTags(ref orderData, "F");

                                        // Orders whose booth has no CmbBoothList entry are skipped
                                        // without a log entry or a message.
                                        if (StaticData.Instance.CmbBoothList.Contains(orderInfo.BoothID))
                                        {
                                            transmitData.EndPointName = StaticData.Instance.CmbBoothList[orderInfo.BoothID]?.GetValueOrDefault("VtID", "");
                                            transmitData.OrderData = orderData;

                                            // Unlike the manual path, the reply is kept and
                                            // checked so the user can see what the server said
                                            // about this order.
                                            var result = SendOrderToServer(transmitData);

                                            // An empty reply string means nothing is shown for
                                            // this order.
                                            if (!string.IsNullOrEmpty(result.ToString()))
                                            {
                                                ServerResponse serverResponse = UIHelper.ProcessServerResponse(result.ToString());
                                                // Both the informational and the error reply types
                                                // open a box titled "Error"; because this runs
                                                // inside the loop, each order can raise its own box.
                                                if (serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_INFO || serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                                {
                                                    messageBoxService.ShowMessage(serverResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _logger.Error("{Class} : {Method}, Order cannot be cancel.", "OrderManager", "CancelOrder");
                                    }
                                }
                            }
                            
                        }
                        // Returned after any prompt outcome, including when the user declines.
                        return OrderManagerResponse.OrderSuccessfull;
                    }
                }


                // Reached when Args[0] is not a sequence or Args[1] is not the message box
                // service; a missing notification service is not an error on this path.
                _logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: List of orders.", "OrderManager",
                    "CancelOrder");
                return OrderManagerResponse.InvalidArgument;
            }

            // A null command or fewer than two arguments ends here.
            _logger.Error("{Class} : {Method}, Less Command Argument received.", "OrderManager", "CancelOrder");
            return OrderManagerResponse.LessArgument;
        }
    }
}
