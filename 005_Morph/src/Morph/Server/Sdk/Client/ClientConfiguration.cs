using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Morph.Server.Sdk.Model;

namespace Morph.Server.Sdk.Client
{
    /// <summary>How a <see cref="MorphServerApiClient"/> reaches its server.</summary>
    public class ClientConfiguration
    {
        /// <summary>The server address; its scheme may be left to <see cref="HttpSecurityState"/>.</summary>
        public Uri ApiUri { get; set; }

        /// <summary>How long a short call may take.</summary>
        public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>How long a file transfer may take.</summary>
        public TimeSpan FileTransferTimeout { get; set; } = TimeSpan.FromHours(4);

        public HttpSecurityState HttpSecurityState { get; set; } = HttpSecurityState.Default;

        /// <summary>Accepts a server certificate the system does not trust (null: the system decides).</summary>
        public Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> ServerCertificateCustomValidationCallback { get; set; }

        public ILegacyApiSessionRefresher LegacySessionRefresher { get; set; }

        public string ClientId { get; set; } = MorphServerApiClientGlobalConfig.ClientId;

        public string ClientType { get; set; } = MorphServerApiClientGlobalConfig.ClientType;
    }
}
