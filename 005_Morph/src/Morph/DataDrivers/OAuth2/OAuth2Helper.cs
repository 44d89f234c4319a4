/*
 * Turns a web location connector's settings into a ClientConfiguration: its request timeout, read
 * as seconds, and, only when the connector enables a proxy, a proxy block copied field by field.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.OAuth2.Model;

namespace Morph.DataDrivers.OAuth2
{
    public static class OAuth2Helper
    {
        public static ClientConfiguration BuildClientConfiguration(WebLocationDataConnector webLocationDataConnector)
        {
            if (webLocationDataConnector == null)
            {
                throw new ArgumentNullException("webLocationDataConnector");
            }

            var clientConfiguration =
                new ClientConfiguration
                {
                    Timeout = TimeSpan.FromSeconds(webLocationDataConnector.RequestTimeout)
                };

            // Without UseProxy the configuration keeps its default None, so proxy values on the
            // connector are ignored; otherwise the object is wrapped as Some through
            // FSharpOption's implicit conversion.
            if (webLocationDataConnector.UseProxy)
            {
                clientConfiguration.ProxyConfiguration = new ProxyConfiguration
                {
                    ProxyHost = webLocationDataConnector.ProxyHost,
                    ProxyLogin = webLocationDataConnector.ProxyLogin,
                    ProxyPassword = webLocationDataConnector.ProxyPassword,
                    ProxyPort = webLocationDataConnector.ProxyPort
                };
            }

            return clientConfiguration;
        }
    }
}
