using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Which request samples the custom API server keeps: None | OnlyFailed | Both (failed and succeeded).
    /// </summary>
    [Serializable]
    public sealed class RequestSamples : IEquatable<RequestSamples>, IStructuralEquatable, IComparable<RequestSamples>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int None = 0;
            public const int OnlyFailed = 1;
            public const int Both = 2;
        }

        private static readonly string[] _names = { "None", "OnlyFailed", "Both" };

        internal readonly int _tag;

        private static readonly RequestSamples _unique_None = new RequestSamples(Tags.None);
        private static readonly RequestSamples _unique_OnlyFailed = new RequestSamples(Tags.OnlyFailed);
        private static readonly RequestSamples _unique_Both = new RequestSamples(Tags.Both);

        private RequestSamples(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static RequestSamples None => _unique_None;

        public static RequestSamples OnlyFailed => _unique_OnlyFailed;

        public static RequestSamples Both => _unique_Both;

        public bool IsNone => this._tag == Tags.None;

        public bool IsOnlyFailed => this._tag == Tags.OnlyFailed;

        public bool IsBoth => this._tag == Tags.Both;

        /// <summary>Failed requests are kept by OnlyFailed and Both.</summary>
        public bool IsFailedRegistered => this.IsOnlyFailed || this.IsBoth;

        /// <summary>Succeeded requests are kept by Both only.</summary>
        public bool IsSucceedRegistered => this.IsBoth;

        public bool Equals(RequestSamples other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as RequestSamples);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as RequestSamples);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(RequestSamples other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as RequestSamples);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as RequestSamples);

        public override string ToString() => _names[this._tag];
    }
}
