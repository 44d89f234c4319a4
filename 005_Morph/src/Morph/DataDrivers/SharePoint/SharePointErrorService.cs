/*
 * Turns failed SharePoint HTTP responses into an ApiException that carries the status code and a
 * message. A 401 from a SharePoint host, on a request sent with Bearer authorization, gets a fixed
 * message first. Otherwise the response body is parsed as JSON and a label is extracted from it;
 * the label is mapped through ErrorCodes, or used as the message itself if no mapping exists. When
 * no message results, the message falls back to KnownErrorMessages for the status code, and
 * responses with null content are left to the base service.
 */
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.SharePoint
{
    /// <summary>
    /// Errors produced by SharePoint API integrations.
    /// </summary>
    public class SharePointErrorService : IntegratorErrorService
    {
        private readonly Dictionary<string, string> ErrorCodes = new()
        {
        };

        /// <summary>
        /// Interprets a response from a SharePoint API integration.
        /// </summary>
        /// <param name="response">An instance of <see cref="HttpResponseMessage"/>.</param>
        /// <returns></returns>
        protected override async Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            // This check comes before the body is read, so this kind of authentication failure
            // gets the fixed message whatever the body contains.
            if(IsTransferAuthenticationFailure(response))
            {
                return new ApiException((int)response.StatusCode, StringResolver.Lookup(-1523451571));
            }

            if (response.Content is null)
                return await base.FromHttpResponse(response);

            string? message = null;
            if (response.Content is not null)
            {
                JToken? body = null;
                try
                {
                    // A body that is not valid JSON throws JsonException, which is swallowed so
                    // that the body stays null and the status-code fallback applies.
                    body = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JToken;
                }
                catch (JsonException)
                {
                }
                if(body is not null)
                {
                    // An empty label leaves the message null, which sends the code to the
                    // status-code lookup.
                    var key = LabelExtractor.ExtractLabelFromToken(body);
                    if (!string.IsNullOrWhiteSpace(key))
                        ErrorCodes.TryGetValue(key, out message);
                    if (string.IsNullOrWhiteSpace(message))
                        message = key;
                }
            }
            // If the status code is not in KnownErrorMessages either, the exception is built with
            // a null message.
            if(string.IsNullOrWhiteSpace(message))
                KnownErrorMessages.TryGetValue((int)response.StatusCode, out message);

            return new ApiException((int)response.StatusCode, message);
        }

        private static bool IsTransferAuthenticationFailure(HttpResponseMessage response)
        {
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return false;

            var request = response.RequestMessage;
            // Without the original request URI the host cannot be checked, so the response is not
            // treated as this kind of failure.
            if (request?.RequestUri is null)
                return false;

            if (!IsSharePointHost(request.RequestUri))
                return false;

            // A request with no Authorization header yields a null scheme and fails this
            // case-insensitive comparison.
            if (!string.Equals(request.Headers.Authorization?.Scheme, "Bearer", System.StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        private static bool IsSharePointHost(System.Uri uri)
        {
            var host = uri.Host;
            // The match is a case-insensitive suffix check that includes the leading dot. For
            // example, "tenant.sharepoint.com" matches, while a bare "sharepoint.com" host does
            // not.
            return host.EndsWith(".sharepoint.com", System.StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".sharepoint.us", System.StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".sharepoint.de", System.StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".sharepoint.cn", System.StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".sharepoint.any", System.StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".sharepoint-df.com", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
