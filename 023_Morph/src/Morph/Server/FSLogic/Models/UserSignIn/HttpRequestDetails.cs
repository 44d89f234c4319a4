using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Primitives;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// What the sign-in and authorization code reads from one incoming request: the client's and
    /// the server's address, whether the request came from the local machine, and its headers.
    /// </summary>
    [Serializable]
    public sealed class HttpRequestDetails
    {
        /// <summary>Shared defaults (a loopback request and one of unknown address), set by App.Connectors.HttpRequestDetailsDefaults.</summary>
        internal static HttpRequestDetails loopbackDefault;
        internal static HttpRequestDetails unknownAddressDefault;
        internal static int InitStage;

        internal IPAddress clientRequestIp;
        internal IPAddress serverRequestIp;
        internal bool isLocalRequest;
        internal IDictionary<string, StringValues> headers;

        public HttpRequestDetails(IPAddress clientRequestIp, IPAddress serverRequestIp, bool isLocalRequest, IDictionary<string, StringValues> headers)
        {
            this.clientRequestIp = clientRequestIp;
            this.serverRequestIp = serverRequestIp;
            this.isLocalRequest = isLocalRequest;
            this.headers = headers;
        }

        public IPAddress ClientRequestIp => this.clientRequestIp;

        public IPAddress ServerRequestIp => this.serverRequestIp;

        public bool IsLocalRequest => this.isLocalRequest;

        public IDictionary<string, StringValues> Headers => this.headers;
    }
}
