/*
 * Builds the public URL for a custom API route by joining "web-api", the environment's base path
 * and the route's path, then adding scheme and host from the current server settings. If no server
 * name is configured, it uses localhost with the configured port and sets the boolean argument of
 * ApiEndpointPublicUrl to true. An endpoint whose route did not parse gets an empty URL.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public class ApiServerEndpointPublicUrlBuilder : IApiServerEndpointPublicUrlBuilder
    {
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// This is captured once, so the port comes from the settings at construction time and
        /// later port changes are not reflected here.
        /// </summary>
        private ServerNameSetting _fallBackServerName;

        public ApiServerEndpointPublicUrlBuilder(ISettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
            var serverSettings = settingsManager.CurrentSettings;
            _fallBackServerName = new ServerNameSetting(
                OptionExt.SomeIfNotNullOrEmptyString("localhost"),
                serverSettings.Port);
        }

        private string ComposeUrlSegment(params string[] segments)
        {
            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }

            // Leading and trailing slashes are trimmed from each segment before joining. For
            // example, "web-api", "/api/" and "orders/{id}" become "web-api/api/orders/{id}".
            return string.Join("/", segments.Select(x => x.Trim('/')));
        }

        public ApiEndpointPublicUrl Build(
            CustomRoute customRoute,
            ApiServerEnvironmentSettings environmentSettings)
        {
            if (customRoute == null)
            {
                throw new ArgumentNullException(nameof(customRoute));
            }

            var relativeUrl = ComposeUrlSegment("web-api", environmentSettings.BaseUrlPath, customRoute.UrlPath);
            // Settings are read on every call, so a server name configured after construction
            // takes effect right away.
            var serverSettings = _settingsManager.CurrentSettings;

            if (serverSettings.ServerNameSetting.IsConfigured())
            {
                return new ApiEndpointPublicUrl(
                    ServerUrlHelper.BuildServerUrl(serverSettings.UseSSL, serverSettings.ServerNameSetting, relativeUrl)
                        .ValueOrThrowException("Full public url is null").ToString(),
                    false,
                    customRoute.GetParameters());
            }

            return new ApiEndpointPublicUrl(
                ServerUrlHelper.BuildServerUrl(serverSettings.UseSSL, _fallBackServerName, relativeUrl)
                    .ValueOrThrowException("Full public url is null").ToString(),
                true,
                customRoute.GetParameters());
        }

        public ApiEndpointPublicUrl Build(
            ApiServerEndpoint apiServerEndpoint,
            ApiServerEnvironmentSettings environmentSettings)
        {
            // Only a route that parsed successfully gets a URL; any other parse result yields an
            // empty URL, true for the flag and no parameters.
            if (apiServerEndpoint.CustomRouteParseResult is CustomRouteParseResult.Ok routeOk)
            {
                return Build(routeOk.route, environmentSettings);
            }

            return new ApiEndpointPublicUrl("", true, Array.Empty<string>());
        }
    }
}
