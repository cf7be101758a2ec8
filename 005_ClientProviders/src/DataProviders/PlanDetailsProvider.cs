/*
 * Fetches fee-and-commission plan details for a formula id over HTTP. Initialize must run first:
 * it finds the fee-and-commission server and its token server in the endpoint manager, copies both
 * configurations into the HTTP wrapper's configuration type and builds the request client from
 * them. GetData then reads FormulaId from the request bag and hands back the pending request task.
 */
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using HttpClientWrapper;
using HttpClientWrapper.Configurations;
using NLog;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Client.Global.Extensions;

namespace Client.Providers.DataProviders;

public class PlanDetailsProvider : IDataProvider
{
    private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

    private HttpEndpointConfiguration feeAndCommissionServer;
    private HttpEndpointConfiguration tokenFeeAndCommissionServer;
    private HttpClientRequestForFeeAndCommission feeAndCommissionEndpoint;

    public string ProviderID
    {
        get { return "PlanDetailsService"; }
    }


    /// <summary>
    /// Reads FormulaId from the request bag, with 0 as the fallback, and passes it on as the
    /// generic argument.
    /// </summary>
    public object GetData(ExpandoObject requestInfo)
    {
        var FormulaId = requestInfo.GetValueOrDefault("FormulaId", 0);

        // This returns the pending Task rather than its result, so callers receive a
        // Task<DetailedMethodForIxnevex>.
        return GetPlainDetailedAgaintsFormulaId(FormulaId);
    }


    public TResult GetData<TResult>(ExpandoObject requestInfo)
    {
        // TResult must be Task<DetailedMethodForIxnevex>, or the cast throws InvalidCastException.
        return (TResult)GetData(requestInfo);
    }

    /// <summary>
    /// The value goes into the query through an as-cast to int?, so a value that is not an int
    /// becomes null and is written as an empty FormulaId; for 42 the path is
    /// /api/FeeAndCommission/GetMethod?FormulaId=42.
    /// </summary>
    public async Task<DetailedMethodForIxnevex> GetPlainDetailedAgaintsFormulaId<TData>(TData data)
    {
        var response = await feeAndCommissionEndpoint.SendAsync<DetailedMethodForIxnevex>(HttpMethod.Get, $"/api/FeeAndCommission/GetMethod?FormulaId={data as int?}").ConfigureAwait(false);
        // Only the response's Result member reaches the caller.
        return response.Result;
    }

    /// <summary>
    /// Returns false, leaving all three fields unset, when either endpoint is missing or not a
    /// Communication HTTP configuration; GetData needs a true result here because
    /// feeAndCommissionEndpoint is only assigned at the end.
    /// </summary>
    public bool Initialize(Communication.Interfaces.IReadOnlyEndPointManager endPointManager)
    {
        _logger.Info("PlanDetailsProvider :Initialize Initialize Plan Details Provider.");
        if (endPointManager.GetHttpEndPoint("FeeAndCommissionServer") is not Communication.Configurations.HttpEndpointConfiguration feeCommissionServer ||
               endPointManager.GetHttpEndPoint("TokenSeverForFeeAndCommission") is not Communication.Configurations.HttpEndpointConfiguration tokenServerForFeeAndA)
        {
            return false;
        }

        // Copies four settings into the wrapper's configuration type; each backup endpoint gets
        // the same four fields, without its own backups.
        feeAndCommissionServer = new()
        {
            Name = feeCommissionServer.Name,
            precedence = feeCommissionServer.precedence,
            QueryEndPoint = feeCommissionServer.QueryEndPoint,
            QueryTimeout = feeCommissionServer.QueryTimeout,
            backUpEndpoints = feeCommissionServer.backUpEndpoints.Select(x =>
            {
                var temp = x as Communication.Configurations.HttpEndpointConfiguration;
                return new HttpEndpointConfiguration
                {
                    Name = temp.Name,
                    precedence = temp.precedence,
                    QueryEndPoint = temp.QueryEndPoint,
                    QueryTimeout = temp.QueryTimeout
                };
            }).ToList()
        };

        tokenFeeAndCommissionServer = new()
        {
            Name = tokenServerForFeeAndA.Name,
            precedence = tokenServerForFeeAndA.precedence,
            QueryEndPoint = tokenServerForFeeAndA.QueryEndPoint,
            QueryTimeout = tokenServerForFeeAndA.QueryTimeout,
            backUpEndpoints = tokenServerForFeeAndA.backUpEndpoints.Select(x =>
            {
                var temp = x as Communication.Configurations.HttpEndpointConfiguration;
                return new HttpEndpointConfiguration
                {
                    Name = temp.Name,
                    precedence = temp.precedence,
                    QueryEndPoint = temp.QueryEndPoint,
                    QueryTimeout = temp.QueryTimeout
                };
            }).ToList()
        };
        // The client uses the main server's QueryTimeout; the token server's timeout is not passed
        // separately.
        feeAndCommissionEndpoint = new(feeAndCommissionServer, tokenFeeAndCommissionServer, feeAndCommissionServer.QueryTimeout);
        return true;
    }
}
