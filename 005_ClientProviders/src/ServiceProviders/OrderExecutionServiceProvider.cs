/*
 * Routes an order message to a communication endpoint chosen per message and turns the reply into
 * a status for the caller. Initialize does no setup of its own. SendData expects an ExpandoObject
 * with "EndPointName" and "OrderData" entries. It looks the endpoint up in the EndPointManager
 * singleton, sends the order data and blocks until the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using Client.Communication;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using NLog;
using IServiceProvider = Client.Providers.Interfaces.IServiceProvider;

namespace Client.Providers.ServiceProviders
{
    /// <summary>
    /// Order service Provider.
    /// </summary>
    public class OrderExecutionServiceProvider : IServiceProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        public string ProviderID => "OrderExec";

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            _logger.Info("{Class} : {Method}, Initialize OrderExec Provider.", nameof(OrderExecutionServiceProvider), "Initialize");
            return true;
        }

        public object SendData<TData>(TData data)
        {
            // Any value that is not an ExpandoObject, including null, throws before any lookup
            // happens.
            var messageObject = (data as ExpandoObject) ?? throw new Exception("Invalid MessageObject found");
            var endPointName = messageObject.GetValueOrDefault("EndPointName", "");
            // A missing or empty name returns a message instead of throwing, whereas a missing
            // OrderData entry below throws.
            if (string.IsNullOrEmpty(endPointName))
            {
                return "No EndPoint is configured for this booth";
            }

            var orderData = (messageObject.GetValueOrDefault("OrderData", null as ExpandoObject)) ?? throw new Exception("Invalid MessageObject found");
            var endPoint = EndPointManager.Instance.GetEndPoint(endPointName);
            if (endPoint == null)
            {
                var boothId = orderData.GetValueOrDefault("BoothID", null);
                return $"Unable to route order from {boothId} booth. Please contact support for further assistance.";
            }

            // Wait blocks until the reply stream completes and yields its last item. An empty
            // stream throws rather than returning null.
            var value = endPoint.Send(orderData).Wait();
            if (value == null) return "Request timeout";
            // Return convention: string.Empty for "ACK" and a fixed error text for "NAK". Any
            // other reply, including other strings, is returned unchanged.
            if (value is string resp)
            {
                if (resp.Equals("ACK"))
                {
                    return string.Empty;
                }

                if (resp.Equals("NAK"))
                {
                    _logger.Error("{Class} : {Method}, Something went Wrong on server, unable to process request.", nameof(OrderExecutionServiceProvider), "SendData");
                    return "Something went wrong on server, unable to process request.";
                }
            }
            return value;

        }
    }
}
