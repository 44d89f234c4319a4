using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Builds an absolute URL on the server's public name: http or https, the host, the port when
    /// one is set, then the relative path. None while no host name is set.
    /// </summary>
    public static class ServerUrlHelper
    {
        public static FSharpOption<Uri> BuildServerUrl(bool useSsl, ServerNameSetting serverName, string relativeUrl)
        {
            if (serverName == null || serverName.ServerHost == null || string.IsNullOrWhiteSpace(serverName.ServerHost.Value))
            {
                return FSharpOption<Uri>.None;
            }

            var builder = new UriBuilder(useSsl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, serverName.ServerHost.Value.Trim());
            if (serverName.ServerPort != null)
            {
                builder.Port = serverName.ServerPort.Value;
            }

            builder.Path = (relativeUrl ?? string.Empty).TrimStart('/');
            return FSharpOption<Uri>.Some(builder.Uri);
        }
    }
}
