/*
 * Extends the SDK client for the monitor: it authenticates with the current Windows account and
 * accepts a server certificate only when its hash equals a configured thumbprint. Its rescue login
 * and nonce calls run through the base WrappedNoSession with OperationType.NoOperation and
 * delegate to NonPublicRestApiClient, which is built on the base RestClient. GetServerStatus
 * bypasses that path and sends a raw GET through the same HttpClient, turning every failure into a
 * false result.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Monitor.ServerApiClient.Dto;
using Morph.Server.Monitor.ServerApiClient.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json.Linq;

namespace Morph.Server.Monitor.ServerApiClient
{
    internal class MonitorServerApiClient : Morph.Server.Sdk.Client.MorphServerApiClient
    {
        private readonly Uri _apiHost;
        private readonly string _certificateThumbprint;
        private readonly INonPublicRestApiClient _lowLevelApiClient;

        /// <inheritdoc />
        protected override HttpClient BuildHttpClient(ClientConfiguration config, HttpClientHandler httpClientHandler)
        {
            // Sends the credentials of the account the monitor runs under, and replaces the
            // default certificate check with the thumbprint comparison below.
            httpClientHandler.UseDefaultCredentials = true;
            httpClientHandler.ServerCertificateCustomValidationCallback = ServerCertificateCustomValidationCallback;
            return base.BuildHttpClient(config, httpClientHandler);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorServerApiClient"/> class. 
        /// </summary>
        /// <param name="apiHost">the host to connect to</param>
        public MonitorServerApiClient(Uri apiHost, string certificateThumbprint) : base(apiHost)
        {
            _apiHost = apiHost;
            // Trimming lets a pasted value with surrounding spaces still match, for example " ab12
            // " becomes "ab12".
            _certificateThumbprint = certificateThumbprint?.Trim();
            _lowLevelApiClient = new NonPublicRestApiClient(this.RestClient);
        }

#region Api-Specific Methods

        /// <summary>
        /// Maps the data on success; otherwise throws the Error held in the result, so failures
        /// surface as exceptions to the awaiting caller.
        /// </summary>
        private TDataModel MapToResult<TDto, TDataModel>(ApiResult<TDto> apiResult, Func<TDto, TDataModel> mapper)
        {
            if (apiResult.IsSucceed) return mapper(apiResult.Data);
            throw apiResult.Error;
        }

        public async Task<RescueAdminLoginInitResponse> InitRescueAdminLoginAsync(RescueAdminLoginInitRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var result = await WrappedNoSession(async token =>
            {
                var res = await _lowLevelApiClient.InitRescueAdminLoginAsync(new RescueAdminLoginInitRequestDto
                {
                    RndM = request.RndM,
                    PipeHandle = request.PipeHandle,
                    RequestToken = request.RequestToken
                }, token);
                return MapToResult(res, dto => new RescueAdminLoginInitResponse
                {
                    Sr = dto.Sr
                });

            }, cancellationToken, OperationType.NoOperation);
            return result;
        }

        public async Task<string> GetAuthNonceAsync(CancellationToken cancellationToken)
        {
            var result = await WrappedNoSession(async token =>
            {
                return await _lowLevelApiClient
                    .GetAuthNonceAsync(token);
            }, cancellationToken, OperationType.NoOperation);

            return result;
        }
        // Fast check: ask only the HTTP layer if the server responds.
        // No session is required for this endpoint.
        // Returns a rich tuple so the caller can detect specific errors.
        public async Task<(bool isOk, string message)> GetServerStatus(CancellationToken token)
        {
            try
            {
                var req = new HttpRequestMessage(HttpMethod.Get, $"{_apiHost}api/v1/server/status?_={DateTime.Now.Ticks}");
                using var resp = await RestClient.HttpClient.SendAsync(req, token);

                if (!resp.IsSuccessStatusCode)
                {
                    var detail = await resp.Content.ReadAsStringAsync();
                    return (false, detail);
                }

                var j = JToken.Parse(await resp.Content.ReadAsStringAsync());
                // ok is true only when statusCode is present and equals OK in any letter case; a
                // missing field gives false.
                var ok = j.SelectToken("statusCode")?.Value<string>()?.Equals("OK", StringComparison.OrdinalIgnoreCase) ?? false;
                var msg = j.SelectToken("statusMessage")?.Value<string>();
                return (ok, msg);
            }
            catch (Exception ex)
            {
                // Network errors, a rejected certificate, invalid JSON and cancellation all end
                // here instead of throwing.
                return (false, ex.Message);
            }
        }

        private bool ServerCertificateCustomValidationCallback(HttpRequestMessage arg1, X509Certificate2 certificate, X509Chain arg3, SslPolicyErrors arg4)
        {
            // Chain and policy errors are ignored: a self-signed certificate passes if its SHA-1
            // hash matches, and any certificate fails when no thumbprint is configured. The field
            // is read at handshake time, not when the handler is built.
            if (certificate != null
                && !string.IsNullOrEmpty(_certificateThumbprint)
                && string.Equals(certificate.GetCertHashString(), _certificateThumbprint, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }
    #endregion

    }
}
