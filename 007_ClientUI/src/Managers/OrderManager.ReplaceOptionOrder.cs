/*
 * Sends a modification request for an existing option order, taking its inputs from the positional
 * arguments of a CommandInfo. The selected order is validated and copied into a dynamic message,
 * the user is optionally asked to confirm with an order summary, and the message is wrapped with
 * the booth's endpoint name and sent to the server. Error replies are shown in a message box, and
 * locate, locate-quote and ETB-validation replies are passed on to ShowandSendLocateRequest. Each
 * exit path returns an OrderManagerResponse that tells the caller whether the order was sent,
 * declined, invalid or badly called.
 */
using AutoMapper;
using Client.Global;
using Client.Global.Extensions;
using Client.Global.StaticStores;
using Client.LibBO;
using DevExpress.Mvvm;

using System;
using System.Collections.Generic;
using Client.UI.Controls;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Windows;
using Client.UI.Interfaces;
using Client.UI.ViewModels;
using System.Linq;
using NLog;
using Client.UI.Data;

namespace Client.UI.Managers
{
    public partial class OrderManager
    {
        /// <summary>
        /// Arguments by position are the selected order, the message box service, an optional
        /// show-confirmation flag, optional original data for the summary, and an optional
        /// stop-price flag followed by the stop price.
        /// </summary>
        internal OrderManagerResponse ReplaceOptionOrder(CommandInfo commandInfo)
        {
            bool bShowConfirmation = true, bStopPriceEnable = false;
            decimal dStopPrice = 0;
            object originalData = null;
            // Fewer than two arguments gives LessArgument, while a wrong type in the first or
            // second slot falls through to InvalidArgument.
            if (commandInfo.Args.Length >= 2)
            {
                BindableOEMessage selectedOrder = commandInfo.Args[0] as BindableOEMessage;
                if (selectedOrder != null)
                {
                    ICustomMessageBoxService customMessageBoxService = commandInfo.Args[1] as ICustomMessageBoxService;
                    if (customMessageBoxService != null)
                    {
                        if (commandInfo.Args.Length >= 3)
                        {
                            if (commandInfo.Args[2] is bool showConfirmation)
                                bShowConfirmation = showConfirmation;
                        }

                        if (commandInfo.Args.Length >= 4)
                            originalData = commandInfo.Args[3];

                        // The stop price is read only when both slots four and five are present
                        // and slot four holds a bool, so a five-argument call keeps the stop price
                        // disabled at 0.
                        if (commandInfo.Args.Length >= 6)
                        {
                            if (commandInfo.Args[4] is bool isStopPriceEnable)
                            {
                                bStopPriceEnable = isStopPriceEnable;
                                // Convert.ToDecimal turns null into 0 and throws on text that is
                                // not a number.
                                dStopPrice = Convert.ToDecimal(commandInfo.Args[5]);
                            }
                        }

                        IDictionary<string, object> messageToSend = new System.Dynamic.ExpandoObject();
                        // Fills messageToSend through the ref parameter; a null or empty return
                        // string counts as passing validation, and any other text is shown as the
                        // error.
                        string error = UIHelper.ValidateFeildsAndFillData(ref messageToSend, PropertyDescriptorStore.GetPropertyDescriptorCollection(selectedOrder), selectedOrder,
                            bStopPriceEnable, dStopPrice, IsOptionOrder: true);
                        string warningMessage = "";
                        if (string.IsNullOrEmpty(error))
                        {
                            _logger.Error("{Class} : {Method}, Replace order for order Id : {QOrderID}.", nameof(OrderManager), nameof(ReplaceOptionOrder), selectedOrder.QOrderID);
                            string confirmationMessage = "";
                            string orderSummary = GetOrderSummary(messageToSend, originalData);
                            if (!string.IsNullOrEmpty(warningMessage) && !bShowConfirmation)
                                confirmationMessage = "\n\n" + warningMessage;
                            else
                                confirmationMessage = orderSummary + "\n" + warningMessage;

                            // Without a dialog the order is sent only when confirmation is off and
                            // there is no warning; otherwise only a Yes answer sends it, and No or
                            // Cancel both lead to OrderNotConfirm.
                            if ((!bShowConfirmation && string.IsNullOrEmpty(warningMessage)) ||
                                DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(customMessageBoxService, confirmationMessage, "Order Modification Confirmation", MessageButton.YesNoCancel, MessageIcon.Question) == MessageResult.Yes)
                            {
                                MessageProtocol.GetHeaderTags(ref messageToSend, "G");
                                dynamic orderToSend = new System.Dynamic.ExpandoObject();
                                // When the booth is not in the list, EndPointName is an empty
                                // string, and when its stored entry is null, the null-conditional
                                // call leaves EndPointName null.
                                if (StaticData.Instance.CmbBoothList.Contains(selectedOrder.BoothID))
                                {
                                    ExpandoObject booth = StaticData.Instance.CmbBoothList[selectedOrder.BoothID];
                                    orderToSend.EndPointName = booth?.GetValueOrDefault<string>("VtID", "");
                                }
                                else
                                {
                                    orderToSend.EndPointName = "";
                                }
                                orderToSend.OrderData = messageToSend;

                                dynamic response = SendOrderToServer(orderToSend);
                                // A null or empty response skips all reply handling and still
                                // reaches the success return.
                                if (response != null && response.ToString() != string.Empty)
                                {
                                    ServerResponse serverResponse = UIHelper.ProcessServerResponse(response.ToString());
                                    // A reply type left at the enum's default value is treated the
                                    // same as an explicit error reply.
                                    if (serverResponse.ReplyType == default(ENServerReplyType) || serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                    {
                                        DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(customMessageBoxService, serverResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);
                                    }
                                    else if (serverResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE ||
                                             serverResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE ||
                                             serverResponse.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION)
                                    {
                                        // The original CommandInfo is passed along with the
                                        // order's symbol and account, and DestinationType.Option
                                        // marks the request as an option order.
                                        ShowandSendLocateRequest(customMessageBoxService, serverResponse, selectedOrder.Symbol, selectedOrder.Account, commandInfo, DestinationType.Option);
                                    }
                                }
                                // Returned after any send, whatever the server replied, so callers
                                // learn of server errors only through the message box.
                                return OrderManagerResponse.OrderSuccessfull;
                            }
                            return OrderManagerResponse.OrderNotConfirm;
                        }
                        // Reached only when validation returned an error, and the order is not
                        // sent.
                        DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(customMessageBoxService, error, "Error", MessageButton.OK, MessageIcon.Error);
                        return OrderManagerResponse.OrderError;
                    }
                }
                _logger.Error("{Class} : {Method}, Invalid Command Argument received.", nameof(OrderManager), nameof(ReplaceOptionOrder));
                return OrderManagerResponse.InvalidArgument;
            }
            _logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(ReplaceOptionOrder));
            return OrderManagerResponse.LessArgument;
        }  
    }
}
