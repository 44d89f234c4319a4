using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// How the custom API server treats requests that reach it through a reverse proxy.
    /// </summary>
    [Serializable]
    public sealed class ApiProxyOptions : IEquatable<ApiProxyOptions>, IStructuralEquatable
    {
        public ApiProxyOptions(ProxyHeadersHandling headersHandling)
        {
            this.HeadersHandling = headersHandling;
        }

        public ProxyHeadersHandling HeadersHandling { get; }

        public bool Equals(ApiProxyOptions other) => other is not null && Equals(other.HeadersHandling, this.HeadersHandling);

        public override bool Equals(object obj) => this.Equals(obj as ApiProxyOptions);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as ApiProxyOptions);

        public override int GetHashCode() => this.HeadersHandling?.GetHashCode() ?? 0;

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();
    }
}
