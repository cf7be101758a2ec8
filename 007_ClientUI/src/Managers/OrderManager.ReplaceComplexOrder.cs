/*
 * Handles a request to replace a multi-leg complex order. It checks a window permission, unpacks
 * loosely typed command arguments, validates the main order and every leg, and asks the user to
 * confirm unless told not to. It then sends the order to the server and reacts to the reply. While
 * validating the main order it fills an ExpandoObject dictionary with its fields. That dictionary
 * later gets header tags and is wrapped with an endpoint name before sending. Replies that ask for
 * a locate or ETB check are handed to ShowandSendLocateRequest.
 */
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.ViewModels;
using DevExpress.Mvvm;
using NLog;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;

namespace Client.UI.Managers
{
    public partial class OrderManager
    {
        #region ComplexOrder

        /// <summary>
        /// Args are positional: [0] order message, [1] legs, [2] message box service, optional [3]
        /// bool for showing confirmation (default true), optional [4] price used only for the
        /// summary text. Each returned code tells the caller at which stage the method stopped.
        /// </summary>
        private OrderManagerResponse ReplaceComplexOrder(CommandInfo commandInfo)
        {
            // Checked before any argument, so a missing permission returns OrderNotAllowed even
            // for a malformed command.
            if (!PackageManager.Instance.WindowPermissionIsEnable("ComplexTicketWindow", "IsModifyCancelAllowed"))
            {
                return OrderManagerResponse.OrderNotAllowed;
            }
            // Fewer than two arguments gives LessArgument. Exactly two passes this check but then
            // fails the message box check below and ends as InvalidArgument.
            if (commandInfo.Args.Length >= 2)
            {
                if (commandInfo.Args[0] is BindableOEMessage orderEntryMessage)
                {
                    if (commandInfo.Args[1] is IEnumerable<ComplexLegData> complexLegs)
                    {
                        if (commandInfo.Args.Length >= 3 && commandInfo.Args[2] is ICustomMessageBoxService msgbox)
                        {
                            bool showConfirmation = true;
                            object price = null;
                            if (commandInfo.Args.Length >= 4)
                            {
                                // A fourth argument that is not a bool is ignored and the default
                                // of true is kept.
                                if (commandInfo.Args[3] is bool showConfirmationArg)
                                {
                                    showConfirmation = showConfirmationArg;
                                }
                            }
                            if (commandInfo.Args.Length >= 5)
                            {
                                price = commandInfo.Args[4];
                            }
                            IDictionary<string, object> orderData = new ExpandoObject();
                            // Returns an error text that is empty when valid, and fills orderData
                            // by ref; this dictionary is what gets sent later.
                            string mainLegErrorMsg = UIHelper.ValidateFeildsAndFillData(ref orderData, Client.Global.StaticStores.PropertyDescriptorStore.GetPropertyDescriptorCollection(orderEntryMessage), orderEntryMessage, IsComplexOrder: true);
                            string complexLegErrorMsg = "";
                            // A set, so the same error raised by several legs appears only once in
                            // the combined message.
                            HashSet<string> errors = new HashSet<string>();
                            foreach (var complexLeg in complexLegs)
                            {
                                errors.UnionWith(UIHelper.ValidateComplexFields(ComplexLegData.properties, complexLeg, orderEntryMessage.Account, complexLeg.IsEquityLeg));
                            }
                            complexLegErrorMsg = UIHelper.FlattenHashSetToString(errors);
                            // Both texts must be empty to continue; otherwise they are joined,
                            // shown as one error, and OrderError is returned.
                            if (string.IsNullOrEmpty(mainLegErrorMsg) && string.IsNullOrEmpty(complexLegErrorMsg))
                            {
                                _logger.Info("{Class} : {Method}, Replace order for order Id : {QOrderID}.", nameof(OrderManager), nameof(ReplaceComplexOrder), orderEntryMessage.QOrderID);
                                string detailsMessage = "";
                                string messageIfShowConfirmationIsTrue = GetOrderSummary(orderEntryMessage, price, false, 0, complexLegs);
                                if (!string.IsNullOrEmpty(complexLegErrorMsg) && showConfirmation == false)
                                {
                                    detailsMessage = "\n\n" + complexLegErrorMsg;
                                }
                                else
                                {
                                    messageIfShowConfirmationIsTrue = messageIfShowConfirmationIsTrue + "\n" + complexLegErrorMsg;
                                    detailsMessage = messageIfShowConfirmationIsTrue;
                                }
                                // With showConfirmation false the dialog is skipped; otherwise
                                // only Yes sends the order, and No or Cancel yields
                                // OrderNotConfirm.
                                if ((showConfirmation == false && string.IsNullOrEmpty(complexLegErrorMsg)) || msgbox.ShowMessage(detailsMessage, "Order Modification Confirmation", MessageButton.YesNoCancel, MessageIcon.Question) == MessageResult.Yes)
                                {
                                    MessageProtocol.GetHeaderTags(ref orderData, "G");

                                    dynamic qafieldData = new ExpandoObject();

                                    // If the booth entry is not an ExpandoObject the
                                    // null-conditional gives null; a missing VtID key falls back
                                    // to an empty string.
                                    qafieldData.EndPointName = (Client.UI.Data.StaticData.Instance.CmbBoothList[orderEntryMessage.BoothID] as System.Dynamic.ExpandoObject)?.GetValueOrDefault<string>("VtID", "");
                                    qafieldData.OrderData = orderData;
                                    dynamic serverResponse = SendOrderToServer(qafieldData);
                                    // A null or empty reply skips reply handling, but the method
                                    // still returns OrderSuccessfull.
                                    if (serverResponse != null && serverResponse.ToString() != string.Empty)
                                    {
                                        Client.UI.Data.ServerResponse response = UIHelper.ProcessServerResponse(serverResponse.ToString());
                                        // A reply type of 0 is handled the same way as an explicit
                                        // server error.
                                        if (response.ReplyType == 0 || response.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                        {
                                            msgbox.ShowMessage(response.Message, "Error", MessageButton.OK, MessageIcon.Error);
                                        }
                                        else if (response.Operation == ENServerReplyOperations.OPERATION_LOCATE ||
                                                response.Operation == ENServerReplyOperations.OPERATION_LOCATE_QUOTE ||
                                                response.Operation == ENServerReplyOperations.OPERATION_ETB_VALIDATION)
                                        {
                                            // The whole commandInfo is passed so the locate flow
                                            // receives the original arguments.
                                            ShowandSendLocateRequest(msgbox, response, orderEntryMessage.Symbol, orderEntryMessage.Account, commandInfo, DestinationType.Complex);
                                        }
                                    }
                                    // Reply errors are only shown to the user; the returned code
                                    // still reports that the order was sent.
                                    return OrderManagerResponse.OrderSuccessfull;
                                }
                                return OrderManagerResponse.OrderNotConfirm;
                            }
                            else
                            {
                                msgbox.ShowMessage(mainLegErrorMsg + complexLegErrorMsg, "Error", MessageButton.OK, MessageIcon.Error);
                                return OrderManagerResponse.OrderError;
                            }
                        }
                    }
                }
                // Reached when any of the first three arguments has the wrong type.
                _logger.Error("{Class} : {Method}, Invalid Command Argument received.", nameof(OrderManager), nameof(ReplaceComplexOrder));
                return OrderManagerResponse.InvalidArgument;
            }
            else
            {
                _logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(ReplaceComplexOrder));

            }
            return OrderManagerResponse.LessArgument;
        }

        #endregion
    }
}
