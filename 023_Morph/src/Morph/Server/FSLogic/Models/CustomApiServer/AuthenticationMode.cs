using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// How clients of an API environment authenticate: None | HttpBasic | WindowsIdentity |
    /// APIKeys of a location.
    /// </summary>
    [Serializable]
    public abstract class AuthenticationMode : IEquatable<AuthenticationMode>
    {
        public static class Tags
        {
            public const int None = 0;
            public const int HttpBasic = 1;
            public const int WindowsIdentity = 2;
            public const int APIKeys = 3;
        }

        private static readonly AuthenticationMode _unique_None = new _Plain(Tags.None);
        private static readonly AuthenticationMode _unique_HttpBasic = new _Plain(Tags.HttpBasic);
        private static readonly AuthenticationMode _unique_WindowsIdentity = new _Plain(Tags.WindowsIdentity);

        internal AuthenticationMode()
        {
        }

        public abstract int Tag { get; }

        public static AuthenticationMode None => _unique_None;

        public static AuthenticationMode HttpBasic => _unique_HttpBasic;

        public static AuthenticationMode WindowsIdentity => _unique_WindowsIdentity;

        public static AuthenticationMode NewAPIKeys(APIKeyLocation location) => new APIKeys(location);

        public bool IsNone => this.Tag == Tags.None;

        public bool IsHttpBasic => this.Tag == Tags.HttpBasic;

        public bool IsWindowsIdentity => this.Tag == Tags.WindowsIdentity;

        public bool IsAPIKeys => this.Tag == Tags.APIKeys;

        [Serializable]
        internal sealed class _Plain : AuthenticationMode
        {
            private readonly int _tag;

            internal _Plain(int tag)
            {
                this._tag = tag;
            }

            public override int Tag => this._tag;
        }

        [Serializable]
        public sealed class APIKeys : AuthenticationMode
        {
            internal APIKeys(APIKeyLocation location)
            {
                this.location = location;
            }

            public APIKeyLocation location { get; }

            public override int Tag => Tags.APIKeys;
        }

        public bool Equals(AuthenticationMode other) =>
            other is not null && other.Tag == this.Tag
            && (this is not APIKeys a || Equals(a.location, ((APIKeys)other).location));

        public override bool Equals(object obj) => this.Equals(obj as AuthenticationMode);

        public override int GetHashCode() => this is APIKeys a ? HashCode.Combine(this.Tag, a.location) : this.Tag;
    }
}
