using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Who authorized a gateway push trigger at the gateway, and when (an F# record).
    /// </summary>
    [Serializable]
    public sealed class AuthorizationInfo : IEquatable<AuthorizationInfo>
    {
        public AuthorizationInfo(string authorizedBy, DateTime authorizedOn)
        {
            this.AuthorizedBy = authorizedBy;
            this.AuthorizedOn = authorizedOn;
        }

        public string AuthorizedBy { get; }

        public DateTime AuthorizedOn { get; }

        public bool Equals(AuthorizationInfo other) =>
            other is not null && string.Equals(this.AuthorizedBy, other.AuthorizedBy, StringComparison.Ordinal) && this.AuthorizedOn == other.AuthorizedOn;

        public override bool Equals(object obj) => this.Equals(obj as AuthorizationInfo);

        public override int GetHashCode() => HashCode.Combine(this.AuthorizedBy, this.AuthorizedOn);
    }
}
