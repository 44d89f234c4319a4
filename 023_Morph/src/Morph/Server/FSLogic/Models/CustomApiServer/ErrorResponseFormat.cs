using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The body format of error responses of the custom API server: Json | XML.
    /// </summary>
    [Serializable]
    public sealed class ErrorResponseFormat : IEquatable<ErrorResponseFormat>, IStructuralEquatable, IComparable<ErrorResponseFormat>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Json = 0;
            public const int XML = 1;
        }

        private static readonly string[] _names = { "Json", "XML" };

        internal readonly int _tag;

        private static readonly ErrorResponseFormat _unique_Json = new ErrorResponseFormat(Tags.Json);
        private static readonly ErrorResponseFormat _unique_XML = new ErrorResponseFormat(Tags.XML);

        private ErrorResponseFormat(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static ErrorResponseFormat Json => _unique_Json;

        public static ErrorResponseFormat XML => _unique_XML;

        public bool IsJson => this._tag == Tags.Json;

        public bool IsXML => this._tag == Tags.XML;

        public bool Equals(ErrorResponseFormat other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as ErrorResponseFormat);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as ErrorResponseFormat);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(ErrorResponseFormat other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as ErrorResponseFormat);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as ErrorResponseFormat);

        public override string ToString() => _names[this._tag];
    }
}
