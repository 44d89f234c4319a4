/*
 * Carries client settings: a timeout that defaults to 100 seconds, and an F# option for proxy
 * settings that starts as None until a proxy is assigned.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.OAuth2.Model
{
    public class ClientConfiguration
    {
        private TimeSpan timeout = TimeSpan.FromSeconds(100);

        private FSharpOption<ProxyConfiguration> proxyConfiguration = FSharpOption<ProxyConfiguration>.None;

        public TimeSpan Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        public FSharpOption<ProxyConfiguration> ProxyConfiguration
        {
            get { return this.proxyConfiguration; }
            set { this.proxyConfiguration = value; }
        }
    }
}
