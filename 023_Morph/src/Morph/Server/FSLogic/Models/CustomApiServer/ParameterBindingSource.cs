using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Where a workflow parameter of a custom API endpoint takes its value from (an F# union). The
    /// tag numbers are the ones App.Connectors.ParameterBindingSourceHasher switches on (1 query
    /// parameter, 2 header, 7 custom value, 9 unknown source); the cases without data fill the
    /// other numbers in the order of the console's ModuleParameterBindingSourceTypeDto.
    /// </summary>
    [Serializable]
    public abstract class ParameterBindingSource : IEquatable<ParameterBindingSource>
    {
        public static class Tags
        {
            public const int UrlPathSegmentParameter = 0;
            public const int UrlQueryParameter = 1;
            public const int RequestHeader = 2;
            public const int RequestBody = 3;
            public const int RequestIp = 4;
            public const int RequestUrl = 5;
            public const int RequestHttpMethod = 6;
            public const int CustomValue = 7;
            public const int CredentialIdentity = 8;
            public const int UnknownSource = 9;
        }

        internal readonly int _tag;

        internal ParameterBindingSource(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        private sealed class NoData : ParameterBindingSource
        {
            internal NoData(int tag) : base(tag)
            {
            }
        }

        private static readonly ParameterBindingSource _unique_UrlPathSegmentParameter = new NoData(Tags.UrlPathSegmentParameter);
        private static readonly ParameterBindingSource _unique_RequestBody = new NoData(Tags.RequestBody);
        private static readonly ParameterBindingSource _unique_RequestIp = new NoData(Tags.RequestIp);
        private static readonly ParameterBindingSource _unique_RequestUrl = new NoData(Tags.RequestUrl);
        private static readonly ParameterBindingSource _unique_RequestHttpMethod = new NoData(Tags.RequestHttpMethod);
        private static readonly ParameterBindingSource _unique_CredentialIdentity = new NoData(Tags.CredentialIdentity);

        public static ParameterBindingSource UrlPathSegmentParameter => _unique_UrlPathSegmentParameter;
        public static ParameterBindingSource RequestBody => _unique_RequestBody;
        public static ParameterBindingSource RequestIp => _unique_RequestIp;
        public static ParameterBindingSource RequestUrl => _unique_RequestUrl;
        public static ParameterBindingSource RequestHttpMethod => _unique_RequestHttpMethod;
        public static ParameterBindingSource CredentialIdentity => _unique_CredentialIdentity;

        public static ParameterBindingSource NewUrlQueryParameter(string queryParameterName) => new UrlQueryParameter(queryParameterName);
        public static ParameterBindingSource NewRequestHeader(string headerName) => new RequestHeader(headerName);
        public static ParameterBindingSource NewCustomValue(string value) => new CustomValue(value);
        public static ParameterBindingSource NewUnknownSource(XElement content) => new UnknownSource(content);

        public bool IsUrlPathSegmentParameter => this._tag == Tags.UrlPathSegmentParameter;
        public bool IsUrlQueryParameter => this._tag == Tags.UrlQueryParameter;
        public bool IsRequestHeader => this._tag == Tags.RequestHeader;
        public bool IsRequestBody => this._tag == Tags.RequestBody;
        public bool IsRequestIp => this._tag == Tags.RequestIp;
        public bool IsRequestUrl => this._tag == Tags.RequestUrl;
        public bool IsRequestHttpMethod => this._tag == Tags.RequestHttpMethod;
        public bool IsCustomValue => this._tag == Tags.CustomValue;
        public bool IsCredentialIdentity => this._tag == Tags.CredentialIdentity;
        public bool IsUnknownSource => this._tag == Tags.UnknownSource;

        [Serializable]
        public sealed class UrlQueryParameter : ParameterBindingSource
        {
            internal readonly string _queryParameterName;

            internal UrlQueryParameter(string queryParameterName) : base(Tags.UrlQueryParameter)
            {
                this._queryParameterName = queryParameterName;
            }

            public string queryParameterName => this._queryParameterName;
        }

        [Serializable]
        public sealed class RequestHeader : ParameterBindingSource
        {
            internal readonly string _headerName;

            internal RequestHeader(string headerName) : base(Tags.RequestHeader)
            {
                this._headerName = headerName;
            }

            public string headerName => this._headerName;
        }

        [Serializable]
        public sealed class CustomValue : ParameterBindingSource
        {
            internal readonly string _value;

            internal CustomValue(string value) : base(Tags.CustomValue)
            {
                this._value = value;
            }

            public string value => this._value;
        }

        /// <summary>
        /// A stored binding whose kind this version does not know; its element is kept as read.
        /// </summary>
        [Serializable]
        public sealed class UnknownSource : ParameterBindingSource
        {
            internal readonly XElement _content;

            internal UnknownSource(XElement content) : base(Tags.UnknownSource)
            {
                this._content = content;
            }

            public XElement content => this._content;
        }

        private string Payload() => this switch
        {
            UrlQueryParameter q => q._queryParameterName,
            RequestHeader h => h._headerName,
            CustomValue c => c._value,
            UnknownSource u => u._content?.ToString(SaveOptions.DisableFormatting),
            _ => null
        };

        public bool Equals(ParameterBindingSource other) =>
            other is not null && other._tag == this._tag && string.Equals(this.Payload(), other.Payload(), StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as ParameterBindingSource);

        public override int GetHashCode() => HashCode.Combine(this._tag, this.Payload());
    }
}
