/*
 * Fetches and saves client settings over HTTP against the endpoint registered as ProfileServer.
 * Initialize must run first. It copies that endpoint and its backups into the HTTP wrapper's
 * configuration type and builds the request object that GetSettingAsync and SaveSettingAsync both
 * use. Reads send the DTO's identifying fields as a query string, and saves post the DTO
 * serialized to JSON.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Client.Communication.Interfaces;
using Client.LibBO.DTOs;
using Client.Providers.Interfaces;
using HttpClientWrapper;
using HttpClientWrapper.Configurations;
using NLog;

namespace Client.Providers.DataProviders
{
    public class SettingProvider : ISettingsProvider
    {
        private static readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        private string settingServer;
        public string? tokenServer;
        public string ProviderID => "SettingService";

        private HttpClientWrapper.Configurations.HttpEndpointConfiguration settingServerConfig;
        private HttpClientWrapper.Configurations.HttpEndpointConfiguration tokenServerConfig;
        private HttpClientRequestForSetting httpClientRequestForSetting;

        /// <summary>
        /// Builds the query from five DTO fields, so ClientName=A and BoothId=3 give
        /// ...?ClientName=A&amp;...&amp;BoothId=3, with values inserted into the string as they
        /// are. It then returns the Result member of the awaited response.
        /// </summary>
        public async Task<SettingDTO> GetSettingAsync(SettingDTO data)
        {
            return (await httpClientRequestForSetting.GetSettingAsync<SettingDTO>($"{settingServer}/api/v1/Settings/?" +
                $"ClientName={data.ClientName}" +
                $"&ClientVersion={data.ClientVersion}" +
                $"&UserName={data.UserName}" +
                $"&BoothId={data.BoothID}" +
                $"&ComputerIdentifier={data.ComputerIdentifier}").ConfigureAwait(false)).Result;
        }

        public async Task<bool> SaveSettingAsync(SettingDTO data)
        {
            var response = await httpClientRequestForSetting.SaveSettingAsync(HttpMethod.Post, Newtonsoft.Json.JsonConvert.SerializeObject(data)).ConfigureAwait(false);
            // Counts as saved only when the status is 201 Created and the wrapper also reports
            // success, so a 200 OK response yields false.
            return response.StatusCode == System.Net.HttpStatusCode.Created && response.IsSuccess;
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            Communication.Configurations.HttpEndpointConfiguration? settingServerConfiguration =
                endPointManager.GetHttpEndPoint("ProfileServer") as Communication.Configurations.HttpEndpointConfiguration;

            // If the endpoint is missing, or has another configuration type (the as cast then
            // gives null), the provider is left without a request object.
            if (settingServerConfiguration is null)
            {
                return false;
            }
            
            settingServerConfig = new HttpClientWrapper.Configurations.HttpEndpointConfiguration()
            {
                Name = settingServerConfiguration.Name,
                precedence = settingServerConfiguration.precedence,
                QueryEndPoint = settingServerConfiguration.QueryEndPoint,
                QueryTimeout = settingServerConfiguration.QueryTimeout,
                backUpEndpoints = settingServerConfiguration.backUpEndpoints
                .Select(x =>
                {
                    // Each backup entry is converted on its own, and the copies carry no backups
                    // of their own.
                    Communication.Configurations.HttpEndpointConfiguration? bupEndpoint = x as Communication.Configurations.HttpEndpointConfiguration;
                    return new HttpClientWrapper.Configurations.HttpEndpointConfiguration()
                    {
                        Name = bupEndpoint.Name,
                        precedence = bupEndpoint.precedence,
                        QueryEndPoint = bupEndpoint.QueryEndPoint,
                        QueryTimeout = bupEndpoint.QueryTimeout
                    };
                }).ToList()
            };

            httpClientRequestForSetting = new HttpClientRequestForSetting(settingServerConfig, tokenServerConfig, settingServerConfig.QueryTimeout);

            return true;
        }
    }
}
