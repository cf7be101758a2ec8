/*
 * Searches for symbols through the "SymbolLookupServer" HTTP endpoint and parses each
 * pipe-separated match into a SymbolLookupDetail. Initialize builds the server configuration and
 * the request client that GetMatchedSymbolsAsync needs. The lookup builds a query URL from the
 * caller's hint and sends it. It keeps only entries that have at least a title and a description.
 */
using Client.Communication.Interfaces;
using Client.LibBO.DTOs;
using Client.Providers.Interfaces;
using HttpClientWrapper;
using HttpClientWrapper.Configurations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Providers.ServiceProviders
{
    public class SymbolLookupProvider : ISymbolLookupProvider
    {
        private HttpEndpointConfiguration _serverConfig;
        private HttpEndpointConfiguration _tokenConfig;
        private HttpClientRequestForSymbolLookup _httpClientRequest;

        public string ProviderID => "SymbolLookupProvider";

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // A missing or differently typed definition returns false and leaves the request
            // client unset, so a lookup before a successful Initialize throws.
            var serverConfigDefinition = endPointManager.GetHttpEndPoint("SymbolLookupServer") as Communication.Configurations.HttpEndpointConfiguration;
            if (serverConfigDefinition == null)
            {
                return false;
            }

            // Backups that are not a Communication HttpEndpointConfiguration become empty
            // configurations, so the backup list keeps its count and order.
            _serverConfig = new HttpEndpointConfiguration
            {
                Name = serverConfigDefinition.Name,
                precedence = serverConfigDefinition.precedence,
                QueryEndPoint = serverConfigDefinition.QueryEndPoint,
                QueryTimeout = serverConfigDefinition.QueryTimeout,
                backUpEndpoints = serverConfigDefinition.backUpEndpoints.Select(x => x as Communication.Configurations.HttpEndpointConfiguration is Communication.Configurations.HttpEndpointConfiguration val ?
                                                                         new HttpEndpointConfiguration
                                                                         {
                                                                             Name = val.Name,
                                                                             precedence = val.precedence,
                                                                             QueryEndPoint = val.QueryEndPoint,
                                                                             QueryTimeout = val.QueryTimeout
                                                                         } : new HttpEndpointConfiguration()).ToList()
            };

            _httpClientRequest = new HttpClientRequestForSymbolLookup(_serverConfig, _tokenConfig, _serverConfig.QueryTimeout);

            return true;
        }

        public async Task<List<SymbolLookupDetail>> GetMatchedSymbolsAsync(string symbolHint)
        {
            // symbolHint is escaped for the query (so "AT&T" stays one value); m=100 is passed with
            // the request.
            var filter = "/int/api/v1/SymbolLookup?t=" + Uri.EscapeDataString(symbolHint) + "&m=100&x=[]&e=";

            // Sends the relative query URL and reads the body as a SymbolLookup whose Symbols
            // entries are raw strings.
            var response = await _httpClientRequest.GetMatchedSymbolsAsync<SymbolLookup>(filter).ConfigureAwait(false);

            // A failed call or a null result gives an empty list, the same as a search with no
            // matches.
            if (response.IsSuccess && response.Result != null)
            {
                var symbolLookupDetails = new List<SymbolLookupDetail>();
                foreach (var s in response.Result.Symbols)
                {
                    // Each entry is split on '|'. For "ABC-B | Alpha B shares | EX1" the title
                    // becomes "ABC.B", the description "Alpha B shares" and the exchange "EX1",
                    // while SymbolFull keeps the raw text. An entry with no '|' is skipped and one
                    // with two parts gets an empty Exchange. Any parts after the third appear only
                    // in SymbolFull.
                    var splittedSymbol = s.Split('|');
                    if (splittedSymbol.Length > 1)
                    {
                        symbolLookupDetails.Add(
                            new SymbolLookupDetail
                            {
                                SymbolTitle = splittedSymbol[0].Replace('-', '.').Trim(),
                                SymbolDescription = splittedSymbol[1].Trim(),
                                Exchange = splittedSymbol.Length > 2 ? splittedSymbol[2].Trim() : string.Empty,
                                SymbolFull = s
                            });
                    }
                }
                return symbolLookupDetails;
            }

            return new List<SymbolLookupDetail>();
        }
    }
}
