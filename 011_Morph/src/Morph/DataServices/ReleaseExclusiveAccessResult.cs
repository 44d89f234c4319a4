using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    /// <summary>
    /// Closed set of three release outcomes, the counterpart of AcquireExclusiveAccessResult (the
    /// same shape as the resource worker's, _ResourceExclusiveLimiter.cs, which stays out):
    /// 0 = Released, 1 = WasNotAcquired, 2 = AcquiredByDifferentOwner. One shared instance per
    /// case; equality, hashing and ordering use only the tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class ReleaseExclusiveAccessResult : IEquatable<ReleaseExclusiveAccessResult>, IStructuralEquatable, IComparable<ReleaseExclusiveAccessResult>, IComparable, IStructuralComparable
    {
        internal readonly int _tag;
        internal static readonly ReleaseExclusiveAccessResult ReleasedValue = new ReleaseExclusiveAccessResult(0);
        internal static readonly ReleaseExclusiveAccessResult WasNotAcquiredValue = new ReleaseExclusiveAccessResult(1);
        internal static readonly ReleaseExclusiveAccessResult AcquiredByDifferentOwnerValue = new ReleaseExclusiveAccessResult(2);

        internal ReleaseExclusiveAccessResult(int tag)
        {
            _tag = tag;
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ReleaseExclusiveAccessResult Released => ReleasedValue;

        public bool IsReleased => _tag == 0;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ReleaseExclusiveAccessResult WasNotAcquired => WasNotAcquiredValue;

        public bool IsWasNotAcquired => _tag == 1;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static ReleaseExclusiveAccessResult AcquiredByDifferentOwner => AcquiredByDifferentOwnerValue;

        public bool IsAcquiredByDifferentOwner => _tag == 2;

        public int Tag => _tag;

        public override string ToString() => _tag == 0 ? "Released" : _tag == 1 ? "WasNotAcquired" : "AcquiredByDifferentOwner";

        public int CompareTo(ReleaseExclusiveAccessResult obj) => obj != null ? _tag - obj._tag : 1;

        public int CompareTo(object obj) => CompareTo((ReleaseExclusiveAccessResult)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((ReleaseExclusiveAccessResult)obj);

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public override int GetHashCode() => _tag;

        public bool Equals(ReleaseExclusiveAccessResult obj) => obj != null && _tag == obj._tag;

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ReleaseExclusiveAccessResult);

        public override bool Equals(object obj) => Equals(obj as ReleaseExclusiveAccessResult);
    }
}
