using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The authorization of a gateway push trigger at the gateway (an F# union): not yet initialized, not
    /// authorized, authorized (by whom and when), or failed, a gateway error or an unknown state, each with its
    /// message and the authorization known so far.
    /// </summary>
    [Serializable]
    public abstract class GatewayPushAuthorizationState : IEquatable<GatewayPushAuthorizationState>
    {
        public static class Tags
        {
            public const int NotInitialized = 0;
            public const int NotAuthorized = 1;
            public const int Authorized = 2;
            public const int AuthorizationFailed = 3;
            public const int GatewayError = 4;
            public const int Unknown = 5;
        }

        private static readonly GatewayPushAuthorizationState _unique_NotInitialized = new _NotInitialized();

        private static readonly GatewayPushAuthorizationState _unique_NotAuthorized = new _NotAuthorized();

        private GatewayPushAuthorizationState()
        {
        }

        public abstract int Tag { get; }

        public static GatewayPushAuthorizationState NotInitialized => _unique_NotInitialized;

        public static GatewayPushAuthorizationState NotAuthorized => _unique_NotAuthorized;

        public static GatewayPushAuthorizationState NewAuthorized(AuthorizationInfo item) => new Authorized(item);

        public static GatewayPushAuthorizationState NewAuthorizationFailed(string errorMessage, FSharpOption<AuthorizationInfo> authInfo) =>
            new AuthorizationFailed(errorMessage, authInfo);

        public static GatewayPushAuthorizationState NewGatewayError(string errorMessage, FSharpOption<AuthorizationInfo> authInfo) =>
            new GatewayError(errorMessage, authInfo);

        public static GatewayPushAuthorizationState NewUnknown(string details, FSharpOption<AuthorizationInfo> authInfo) =>
            new Unknown(details, authInfo);

        public bool IsNotInitialized => this.Tag == Tags.NotInitialized;
        public bool IsNotAuthorized => this.Tag == Tags.NotAuthorized;
        public bool IsAuthorized => this.Tag == Tags.Authorized;
        public bool IsAuthorizationFailed => this.Tag == Tags.AuthorizationFailed;
        public bool IsGatewayError => this.Tag == Tags.GatewayError;
        public bool IsUnknown => this.Tag == Tags.Unknown;

        public bool Equals(GatewayPushAuthorizationState other) =>
            other is not null && other.Tag == this.Tag && this.SameFields(other);

        public override bool Equals(object obj) => this.Equals(obj as GatewayPushAuthorizationState);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.FieldsHash());

        private protected virtual bool SameFields(GatewayPushAuthorizationState other) => true;

        private protected virtual int FieldsHash() => 0;

        [Serializable]
        public sealed class _NotInitialized : GatewayPushAuthorizationState
        {
            public override int Tag => Tags.NotInitialized;
        }

        [Serializable]
        public sealed class _NotAuthorized : GatewayPushAuthorizationState
        {
            public override int Tag => Tags.NotAuthorized;
        }

        [Serializable]
        public sealed class Authorized : GatewayPushAuthorizationState
        {
            internal readonly AuthorizationInfo item;
            internal Authorized(AuthorizationInfo item) { this.item = item; }
            public override int Tag => Tags.Authorized;
            public AuthorizationInfo Item => this.item;
            private protected override bool SameFields(GatewayPushAuthorizationState other) => Equals(this.item, ((Authorized)other).item);
            private protected override int FieldsHash() => this.item?.GetHashCode() ?? 0;
        }

        /// <summary>A failure with its message and the authorization known so far (the three failure kinds share it).</summary>
        [Serializable]
        public abstract class WithMessage : GatewayPushAuthorizationState
        {
            internal readonly string _message;
            internal readonly FSharpOption<AuthorizationInfo> _authInfo;
            private protected WithMessage(string message, FSharpOption<AuthorizationInfo> authInfo) { this._message = message; this._authInfo = authInfo; }
            public FSharpOption<AuthorizationInfo> authInfo => this._authInfo;
            private protected override bool SameFields(GatewayPushAuthorizationState other) =>
                string.Equals(this._message, ((WithMessage)other)._message, StringComparison.Ordinal) && Equals(this._authInfo, ((WithMessage)other)._authInfo);
            private protected override int FieldsHash() => HashCode.Combine(this._message, this._authInfo);
        }

        [Serializable]
        public sealed class AuthorizationFailed : WithMessage
        {
            internal AuthorizationFailed(string errorMessage, FSharpOption<AuthorizationInfo> authInfo) : base(errorMessage, authInfo) { }
            public override int Tag => Tags.AuthorizationFailed;
            internal string _errorMessage => this._message;
            public string errorMessage => this._message;
        }

        [Serializable]
        public sealed class GatewayError : WithMessage
        {
            internal GatewayError(string errorMessage, FSharpOption<AuthorizationInfo> authInfo) : base(errorMessage, authInfo) { }
            public override int Tag => Tags.GatewayError;
            internal string _errorMessage => this._message;
            public string errorMessage => this._message;
        }

        [Serializable]
        public sealed class Unknown : WithMessage
        {
            internal Unknown(string details, FSharpOption<AuthorizationInfo> authInfo) : base(details, authInfo) { }
            public override int Tag => Tags.Unknown;
            internal string _details => this._message;
            public string details => this._message;
        }
    }
}
