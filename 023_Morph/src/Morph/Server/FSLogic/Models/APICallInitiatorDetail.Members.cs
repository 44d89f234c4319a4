using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The record's constructor, property and structural equality.
    /// </summary>
    public partial class APICallInitiatorDetail : IEquatable<APICallInitiatorDetail>
    {
        public APICallInitiatorDetail(string userAgent)
        {
            this.userAgent = userAgent;
        }

        public string UserAgent => this.userAgent;

        public bool Equals(APICallInitiatorDetail other)
            => other != null && string.Equals(this.userAgent, other.userAgent, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is APICallInitiatorDetail other && this.Equals(other);

        public override int GetHashCode() => this.userAgent == null ? 0 : StringComparer.Ordinal.GetHashCode(this.userAgent);
    }
}
