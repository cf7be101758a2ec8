/*
 * Builds and sends locate quote requests for a symbol and account, optionally after the user
 * confirms a server prompt. ShowandSendLocateRequest asks the user, then hands the symbol, server
 * response and account to SendLocateRequest and resends the original order by destination type.
 * SendLocateRequest turns those arguments into a BindableOEMessage, taking the quote request ID
 * and quantity from the response's extra parameters. SendRequest validates the message into a
 * parameter dictionary, attaches the booth's endpoint name and posts it through SendOrderToServer.
 * Order summaries are delegated to UIHelper.
 */
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.UI.Data;
using Client.UI.Interfaces;
using DevExpress.Mvvm;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Client.UI.Managers
{
    public partial class OrderManager
    {
        /// <summary>
        /// The command calls PerformAction on the static Instance, not on the object that owns the
        /// property.
        /// </summary>
        public DelegateCommand<CommandInfo> PerformActionCommand { get; private set; } = new DelegateCommand<CommandInfo>((x) => Instance.PerformAction(x));

        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        private static readonly object _lock = new object();
        /// <summary>
        /// Returns 0 when validation reports no message and the server reply is null or renders as
        /// empty text; returns -1 when validation reports a message or the reply has any text.
        /// </summary>
        private int SendRequest(bool bLocate, BindableOEMessage OEMessage)
        {
            IDictionary<string, dynamic> dataParams = new ExpandoObject();
            if (string.IsNullOrEmpty(UIHelper.ValidateQuoteFeildsAndFillData(ref dataParams, BindableOEMessage.properties, OEMessage, bLocate)))
            {
                dynamic dataParamsToSend = new ExpandoObject();
                // An unknown booth ID gives an empty endpoint name instead of an error.
                if (StaticData.Instance.CmbBoothList.Contains(OEMessage.BoothID))
                {
                    dataParamsToSend.EndPointName = StaticData.Instance.CmbBoothList[OEMessage.BoothID]?.GetValueOrDefault<string>("VtID", "");
                }
                else
                {
                    dataParamsToSend.EndPointName = "";
                }


                dataParamsToSend.OrderData = dataParams;
                var sendOrderResponse = SendOrderToServer(dataParamsToSend);
                // Any non-empty reply text is treated as failure.
                if (sendOrderResponse != null && sendOrderResponse.ToString() != string.Empty)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }

        internal OrderManagerResponse SendLocateRequest(CommandInfo commandInfo)
        {
            // Args must hold at least three items, in the order symbol string, ServerResponse,
            // account string. A null commandInfo or fewer items gives LessArgument; wrong types
            // give InvalidArgument.
            if (commandInfo != null && commandInfo.Args.Length >= 3)
            {
                if (commandInfo.Args[0] is string
                    && commandInfo.Args[1] is ServerResponse
                    && commandInfo.Args[2] is string)
                {
                    var symbol = (string)commandInfo.Args[0];
                    var response = (ServerResponse)commandInfo.Args[1];
                    var account = (string)commandInfo.Args[2];
                    string extraParams = "";
                    // The quantity stays at 100 unless the extra parameters carry an OrderQty
                    // field.
                    long defaultQty = 100;
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    if (response.ExtraParamsAvailable)
                    {
                        // The extra parameters are split with "=" and "@" as separators, and
                        // fields are then looked up by FIX tag number. The quote request ID stays
                        // empty if its tag is absent.
                        dict = UIHelper.ParseMessage(response.ExtraParams, "=", "@");
                        string defaultQtyStr = "";
                        UIHelper.getField(dict, Convert.ToInt32(FIXTags.QuoteReqID), ref extraParams);
                        if (UIHelper.getField(dict, Convert.ToInt32(FIXTags.OrderQty), ref defaultQtyStr))
                        {
                            // A non-numeric quantity string makes Convert.ToInt32 throw here.
                            defaultQty = Convert.ToInt32(defaultQtyStr);
                        }
                    }

                    // The request is a market buy with message tags 510 and 452, sent
                    // synchronously. ClientID comes from the account's "Name" entry in
                    // CmbAccounts.
                    var locateQuoteRequest = new BindableOEMessage
                    {
                        Account = account,
                        ClientID = StaticData.Instance.CmbAccounts[account].GetValueOrDefault<string>("Name", ""),
                        Side = Convert.ToString((int)OESide.Buy),
                        MessageTag = 510,
                        SubMessageTag = 452,
                        Symbol = symbol,
                        TimeInForce = Settings.Instance.LocateSettings.DefaultTIF,
                        OrderQty = defaultQty,
                        CommType = "\0",
                        OrdType = $"{(int)OrderPriceType.Market}",
                        QuoteReqID = extraParams,
                        Synchronous = 1
                    };
                    // The result of SendRequest is not checked, so LocateRequest is returned even
                    // when validation or sending fails.
                    SendRequest(true, locateQuoteRequest);
                    return OrderManagerResponse.LocateRequest;
                }
                else
                {
                    _logger.Error("{Class} : {Method}, Invalid Command Argument received.", "OrderManager", "SendLocateRequest");
                    return OrderManagerResponse.InvalidArgument;
                }
            }
            else
            {
                _logger.Error("{Class} : {Method}, Less Command Argument received.", "OrderManager", "SendLocateRequest");
                return OrderManagerResponse.LessArgument;
            }
        }

        private void ShowandSendLocateRequest(ICustomMessageBoxService messageBoxService, ServerResponse response,
            string symbol, string account, CommandInfo commandInfo, DestinationType type)
        {
            // Only Yes sends anything. No or any other result leaves without sending.
            var messageResult = messageBoxService.ShowMessage(response.Message, "Locate Information", MessageButton.YesNo, MessageIcon.Question);
            if (messageResult == MessageResult.Yes)
            {
                // Send Locate Request Command
                var locateRequestCommand = new CommandInfo()
                {
                    Args = new object[] { symbol, response, account }
                };
                // The locate goes out first, then the original commandInfo is resent with true as
                // its second argument, routed to the send method matching the destination type.
                SendLocateRequest(locateRequestCommand);

                // Send Order Command
                if (type == DestinationType.Equity)
                {
                    SendOrder(commandInfo, true);
                }

                if (type == DestinationType.Option)
                {
                    SendOptionOrder(commandInfo, true);
                }

                if (type == DestinationType.Complex)
                {
                    SendComplexOrder(commandInfo, true);
                }
            }
            else if (messageResult == MessageResult.No)
            {
                return;
            }
        }

        /// <summary>
        /// Both overloads pass their arguments unchanged to UIHelper. The second takes the message
        /// as dynamic and relies on UIHelper's defaults for peg and legs.
        /// </summary>
        private string GetOrderSummary(BindableOEMessage OEMessage, dynamic setting, bool isPeg = false, decimal PegPrice = 0, IEnumerable<ComplexLegData> Legs = null)
        {
            return UIHelper.GetOrderSummary(OEMessage, setting, isPeg, PegPrice, Legs);
        }

        private string GetOrderSummary(dynamic OEMessage, dynamic setting)
        {
            return UIHelper.GetOrderSummary(OEMessage, setting);
        }
    }
}
