using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The version condition of a change request: NotSpecified (no check) or IfMatch of the
    /// document version the caller saw.
    /// </summary>
    [Serializable]
    public abstract class DocumentVersionMatchCondition : IEquatable<DocumentVersionMatchCondition>, IStructuralEquatable, IStructuralComparable
    {
        public static class Tags
        {
            public const int NotSpecified = 0;
            public const int IfMatch = 1;
        }

        private static readonly DocumentVersionMatchCondition _unique_NotSpecified = new _NotSpecified();

        internal DocumentVersionMatchCondition()
        {
        }

        public abstract int Tag { get; }

        public static DocumentVersionMatchCondition NotSpecified => _unique_NotSpecified;

        public static DocumentVersionMatchCondition NewIfMatch(DocumentVersion documentVersion) => new IfMatch(documentVersion);

        public bool IsNotSpecified => this.Tag == Tags.NotSpecified;

        public bool IsIfMatch => this.Tag == Tags.IfMatch;

        [Serializable]
        internal sealed class _NotSpecified : DocumentVersionMatchCondition
        {
            public override int Tag => Tags.NotSpecified;
        }

        [Serializable]
        public sealed class IfMatch : DocumentVersionMatchCondition
        {
            internal IfMatch(DocumentVersion documentVersion)
            {
                this.documentVersion = documentVersion;
            }

            public DocumentVersion documentVersion { get; }

            public override int Tag => Tags.IfMatch;
        }

        public bool Equals(DocumentVersionMatchCondition other) =>
            other is not null && other.Tag == this.Tag
            && (this is not IfMatch m || Equals(m.documentVersion, ((IfMatch)other).documentVersion));

        public override bool Equals(object obj) => this.Equals(obj as DocumentVersionMatchCondition);

        public override int GetHashCode() => this is IfMatch m ? HashCode.Combine(this.Tag, m.documentVersion) : this.Tag;

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as DocumentVersionMatchCondition);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();

        /// <summary>
        /// Orders by case (NotSpecified first), then IfMatch by the version text.
        /// </summary>
        public int CompareTo(object obj, IComparer comparer)
        {
            var other = (DocumentVersionMatchCondition)obj;
            if (other is null) return 1;
            if (this.Tag != other.Tag) return this.Tag.CompareTo(other.Tag);
            return this is IfMatch m ? string.CompareOrdinal(m.documentVersion.AsString(), ((IfMatch)other).documentVersion.AsString()) : 0;
        }
    }
}
