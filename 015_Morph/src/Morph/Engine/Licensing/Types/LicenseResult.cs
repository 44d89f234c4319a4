using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
    /// <summary>
    /// The engine form of a licence check: the features the licence grants, or the licence error.
    /// LicenseResultInternal.ToLicenseResult builds it; the licensing service and the licence
    /// context storage read it by case (Error, then LicenseFeatures) and take the payload from item.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class LicenseResult : IEquatable<LicenseResult>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int LicenseFeatures = 0;
            public const int Error = 1;
        }

        internal LicenseResult()
        {
        }

        public abstract int Tag { get; }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static LicenseResult NewLicenseFeatures(global::Morph.Engine.Licensing.Types.LicenseFeatures item) => new LicenseFeatures(item);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static LicenseResult NewError(LicenseError item) => new Error(item);

        public bool IsLicenseFeatures => this is LicenseFeatures;

        public bool IsError => this is Error;

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class LicenseFeatures : LicenseResult
        {
            internal readonly global::Morph.Engine.Licensing.Types.LicenseFeatures item;

            internal LicenseFeatures(global::Morph.Engine.Licensing.Types.LicenseFeatures item)
            {
                this.item = item;
            }

            public override int Tag => Tags.LicenseFeatures;

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public global::Morph.Engine.Licensing.Types.LicenseFeatures Item => item;
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class Error : LicenseResult
        {
            internal readonly LicenseError item;

            internal Error(LicenseError item)
            {
                this.item = item;
            }

            public override int Tag => Tags.Error;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public LicenseError Item => item;
        }

        internal object __DebugDisplay() => ToString();

        public override string ToString() => this switch
        {
            LicenseFeatures f => "LicenseFeatures " + f.item,
            Error e => "Error " + e.item,
            _ => base.ToString()
        };

        public bool Equals(LicenseResult obj, IEqualityComparer comp)
        {
            if (obj is null || Tag != obj.Tag)
                return false;
            return this switch
            {
                LicenseFeatures f => ((IStructuralEquatable)f.item).Equals(((LicenseFeatures)obj).item, comp),
                Error e => e.item.Equals(((Error)obj).item, comp),
                _ => false
            };
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is LicenseResult other && Equals(other, comp);

        public bool Equals(LicenseResult obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public override bool Equals(object obj) => obj is LicenseResult other && Equals(other);

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = Tag;
            object item = this switch
            {
                LicenseFeatures f => f.item,
                Error e => e.item,
                _ => null
            };
            int itemHash = item is IStructuralEquatable s ? s.GetHashCode(comp) : (item?.GetHashCode() ?? 0);
            return -1640531527 + (itemHash + ((hash << 6) + (hash >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
