using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    /// <summary>
    /// Closed set of three acquire outcomes, the counterpart of ReleaseExclusiveAccessResult:
    /// 0 = Acquired, 1 = AlreadyAcquired (the lock was held before, so this caller must not
    /// release it), 2 = AcquiredAbandoned (taken over from an owner that ended without releasing).
    /// The exclusive-access step reads the tags 1 and 2. One shared instance per case; equality,
    /// hashing and ordering use only the tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class AcquireExclusiveAccessResult : IEquatable<AcquireExclusiveAccessResult>, IStructuralEquatable, IComparable<AcquireExclusiveAccessResult>, IComparable, IStructuralComparable
    {
        internal readonly int _tag;
        internal static readonly AcquireExclusiveAccessResult AcquiredValue = new AcquireExclusiveAccessResult(0);
        internal static readonly AcquireExclusiveAccessResult AlreadyAcquiredValue = new AcquireExclusiveAccessResult(1);
        internal static readonly AcquireExclusiveAccessResult AcquiredAbandonedValue = new AcquireExclusiveAccessResult(2);

        internal AcquireExclusiveAccessResult(int tag)
        {
            _tag = tag;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static AcquireExclusiveAccessResult Acquired => AcquiredValue;

        public bool IsAcquired => _tag == 0;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static AcquireExclusiveAccessResult AlreadyAcquired => AlreadyAcquiredValue;

        public bool IsAlreadyAcquired => _tag == 1;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static AcquireExclusiveAccessResult AcquiredAbandoned => AcquiredAbandonedValue;

        public bool IsAcquiredAbandoned => _tag == 2;

        public int Tag => _tag;

        public override string ToString() => _tag == 0 ? "Acquired" : _tag == 1 ? "AlreadyAcquired" : "AcquiredAbandoned";

        public int CompareTo(AcquireExclusiveAccessResult obj) => obj != null ? _tag - obj._tag : 1;

        public int CompareTo(object obj) => CompareTo((AcquireExclusiveAccessResult)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((AcquireExclusiveAccessResult)obj);

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(AcquireExclusiveAccessResult obj) => obj != null && _tag == obj._tag;

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as AcquireExclusiveAccessResult);

        public override bool Equals(object obj) => Equals(obj as AcquireExclusiveAccessResult);
    }
}
