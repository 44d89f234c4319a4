using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Whether forwarded-for headers of a reverse proxy are read for the client address (Auto) or ignored (Off).
    /// </summary>
    [Serializable]
    public sealed class ProxyHeadersHandling : IEquatable<ProxyHeadersHandling>, IStructuralEquatable, IComparable<ProxyHeadersHandling>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Auto = 0;
            public const int Off = 1;
        }

        private static readonly string[] _names = { "Auto", "Off" };

        internal readonly int _tag;

        private static readonly ProxyHeadersHandling _unique_Auto = new ProxyHeadersHandling(Tags.Auto);
        private static readonly ProxyHeadersHandling _unique_Off = new ProxyHeadersHandling(Tags.Off);

        private ProxyHeadersHandling(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static ProxyHeadersHandling Auto => _unique_Auto;

        public static ProxyHeadersHandling Off => _unique_Off;

        public bool IsAuto => this._tag == Tags.Auto;

        public bool IsOff => this._tag == Tags.Off;

        public bool Equals(ProxyHeadersHandling other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as ProxyHeadersHandling);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as ProxyHeadersHandling);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(ProxyHeadersHandling other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as ProxyHeadersHandling);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as ProxyHeadersHandling);

        public override string ToString() => _names[this._tag];
    }
}
