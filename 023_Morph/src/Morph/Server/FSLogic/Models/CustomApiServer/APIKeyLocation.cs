using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Where a client puts its API key: in a request header of the given name, or in a URL query
    /// parameter of the given name.
    /// </summary>
    [Serializable]
    public abstract class APIKeyLocation : IEquatable<APIKeyLocation>
    {
        public static class Tags
        {
            public const int RequestHeader = 0;
            public const int UrlParameter = 1;
        }

        internal APIKeyLocation()
        {
        }

        public abstract int Tag { get; }

        public bool IsRequestHeader => this is RequestHeader;

        public bool IsUrlParameter => this is UrlParameter;

        public static APIKeyLocation NewRequestHeader(string headerName) => new RequestHeader(headerName);

        public static APIKeyLocation NewUrlParameter(string name) => new UrlParameter(name);

        [Serializable]
        public sealed class RequestHeader : APIKeyLocation
        {
            internal RequestHeader(string headerName)
            {
                this.headerName = headerName;
            }

            public string headerName { get; }

            public override int Tag => Tags.RequestHeader;
        }

        [Serializable]
        public sealed class UrlParameter : APIKeyLocation
        {
            internal UrlParameter(string name)
            {
                this.name = name;
            }

            public string name { get; }

            public override int Tag => Tags.UrlParameter;
        }

        private string Value => this switch
        {
            RequestHeader h => h.headerName,
            UrlParameter p => p.name,
            _ => null,
        };

        public bool Equals(APIKeyLocation other) =>
            other is not null && other.Tag == this.Tag && string.Equals(other.Value, this.Value, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as APIKeyLocation);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.Value);
    }
}
