/*
 * Holds the outcome of an asset lookup as one of two cases: Found, which carries a
 * ResolvedAssetInfo, or NotFound, which carries the optional id and the path that were tried.
 * Callers build values with NewFound or NewNotFound, test them with IsFound, IsNotFound or Tag,
 * and read the payload through the nested case classes. Equality and ordering compare Tag first
 * and then the payload of the matching case, using the FSharp.Core generic comparers for the item
 * and the optional id. ToString and the debugger display render values with F# structured
 * printing.
 */
namespace Morph.FSContracts.Catalog
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Core;
    
    /// <summary>
    /// Asset resolution result providing rich context about resolution failures.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [RequireQualifiedAccess]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ResolveAssetResult : IEquatable<ResolveAssetResult>, 
        IStructuralEquatable, IComparable<ResolveAssetResult>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Because the constructor is internal, code outside this assembly cannot add subclasses,
        /// so outside code only ever sees the Found and NotFound cases.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ResolveAssetResult))]
        [DebuggerNonUserCode]
        internal ResolveAssetResult()
        {
        }
        
        /// <summary>
        /// Returns the base type so callers handle both outcomes through one type.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        public static ResolveAssetResult NewFound(ResolvedAssetInfo item) => new Found(item);
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsFound => this is Found;
        
        /// <summary>
        /// The id is an F# option, so a lookup made only by path can pass None and still record the
        /// path that failed.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static ResolveAssetResult NewNotFound(FSharpOption<Guid> _attemptedId, string _attemptedPath) => 
            new NotFound(_attemptedId, _attemptedPath);
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsNotFound => this is NotFound;
        
        /// <summary>
        /// Found maps to 0 and NotFound to 1. CompareTo subtracts these numbers, so changing them
        /// changes how values sort.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public int Tag => this switch
        {
            Found _ => 0,
            NotFound _ => 1
        };
        
        /// <summary>
        /// The DebuggerDisplay attributes on this class and on both case classes call this method,
        /// so the debugger shows the same F# formatted text as ToString.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() => 
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<
                FSharpFunc<ResolveAssetResult, string>, 
                Unit, 
                string, 
                string, 
                string>("%+0.8A")).Invoke(this);
        
        /// <summary>
        /// The "%+A" format prints the case name along with its fields, which gives text that can
        /// be read in logs.
        /// </summary>
        public override string ToString() => 
            ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<
                FSharpFunc<ResolveAssetResult, string>, 
                Unit, 
                string, 
                string, 
                ResolveAssetResult>("%+A")).Invoke(this);

        /// <summary>
        /// Sorts by case first and then by payload. A null argument counts as smaller, so any value
        /// sorts after null.
        /// </summary>
        public int CompareTo(ResolveAssetResult obj)
        {
            if (obj is null)
            {
                return 1;
            }

            int thisTag = Tag;
            int otherTag = obj.Tag;
            if (thisTag != otherTag)
            {
                // For example, Found (0) compared with NotFound (1) gives 0 - 1 = -1, so every
                // Found sorts before every NotFound.
                return thisTag - otherTag;
            }

            if (this is Found found)
            {
                // The cast cannot fail here, because equal tags mean obj is the same case as this.
                var otherFound = (Found)obj;
                return found.item.CompareTo(otherFound.item, LanguagePrimitives.GenericComparer);
            }

            var notFound = (NotFound)this;
            var otherNotFound = (NotFound)obj;
            // The optional ids are compared first through the F# generic comparer. The path is
            // checked only when the ids are equal.
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                LanguagePrimitives.GenericComparer, notFound._attemptedId, otherNotFound._attemptedId);
            if (result != 0)
            {
                return result;
            }
            // Ordinal comparison orders paths by their char values, so the result does not depend
            // on the current culture.
            return string.CompareOrdinal(notFound._attemptedPath, otherNotFound._attemptedPath);
        }

        /// <summary>
        /// A non-null argument that is not a ResolveAssetResult throws InvalidCastException. A null
        /// argument passes the cast and returns 1.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((ResolveAssetResult)obj);

        /// <summary>
        /// Follows the same steps as the typed CompareTo, but uses the comparer passed in for the
        /// item and the id instead of the default generic comparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (ResolveAssetResult)obj;
            if (other is null)
            {
                return 1;
            }

            int thisTag = Tag;
            int otherTag = other.Tag;
            if (thisTag != otherTag)
            {
                return thisTag - otherTag;
            }

            if (this is Found found)
            {
                var otherFound = (Found)other;
                return found.item.CompareTo(otherFound.item, comp);
            }

            var notFound = (NotFound)this;
            var otherNotFound = (NotFound)other;
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                comp, notFound._attemptedId, otherNotFound._attemptedId);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(notFound._attemptedPath, otherNotFound._attemptedPath);
        }

        /// <summary>
        /// Each case starts from its own seed, 0 for Found and 1 for NotFound, so equal payloads in
        /// different cases tend to hash differently.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash;
            if (this is Found found)
            {
                hash = 0;
                // With a seed of 0 the shift terms add nothing, so the result is the fixed
                // constant plus the item's hash.
                hash = -1640531527 + (found.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            var notFound = (NotFound)this;
            // With a seed of 1, (1 << 6) + (1 >> 2) = 64, so the first step gives constant +
            // pathHash + 64. That value is then mixed again with the hash of the id. A null path
            // adds 0.
            hash = 1;
            int pathHash = notFound._attemptedPath == null ? 0 : notFound._attemptedPath.GetHashCode();
            hash = -1640531527 + (pathHash + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, notFound._attemptedId) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        /// <summary>
        /// Uses the F# generic equality comparer, so this stays consistent with the Equals
        /// overloads that take a comparer.
        /// </summary>
        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Returns false on a null argument or a different case, so no cast below runs on a value
        /// of the wrong case.
        /// </summary>
        public bool Equals(ResolveAssetResult obj, IEqualityComparer comp)
        {
            if (obj is null || Tag != obj.Tag)
            {
                return false;
            }

            if (this is Found found)
            {
                var otherFound = (Found)obj;
                return found.item.Equals(otherFound.item, comp);
            }

            var notFound = (NotFound)this;
            var otherNotFound = (NotFound)obj;
            // The ids go through the comparer that was passed in, but the paths always use ordinal
            // string equality.
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, notFound._attemptedId, otherNotFound._attemptedId)
                && string.Equals(notFound._attemptedPath, otherNotFound._attemptedPath);
        }

        /// <summary>
        /// An object that is not a ResolveAssetResult, or a null, returns false instead of
        /// throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as ResolveAssetResult;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Matches the comparer overload, except that the item uses its own Equals and the ids use
        /// F# ER equality.
        /// </summary>
        public bool Equals(ResolveAssetResult obj)
        {
            if (obj is null || Tag != obj.Tag)
            {
                return false;
            }

            if (this is Found found)
            {
                var otherFound = (Found)obj;
                return found.item.Equals(otherFound.item);
            }

            var notFound = (NotFound)this;
            var otherNotFound = (NotFound)obj;
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(notFound._attemptedId, otherNotFound._attemptedId)
                && string.Equals(notFound._attemptedPath, otherNotFound._attemptedPath);
        }

        /// <summary>
        /// Sealed together with GetHashCode, so a case class cannot redefine equality without also
        /// changing the hash.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as ResolveAssetResult;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        [SpecialName]
        internal sealed class FoundDebugTypeProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Found instance;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ResolveAssetResult))]
            [DebuggerNonUserCode]
            public FoundDebugTypeProxy(Found instance)
            {
                this.instance = instance;
            }
        }

        [SpecialName]
        internal sealed class NotFoundDebugTypeProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal NotFound instance;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ResolveAssetResult))]
            [DebuggerNonUserCode]
            public NotFoundDebugTypeProxy(NotFound instance)
            {
                this.instance = instance;
            }
        }
        
        /// <summary>
        /// Only the internal constructor can create it. Code outside this assembly obtains one
        /// through NewFound.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(FoundDebugTypeProxy))]
        public class Found : ResolveAssetResult
        {
            /// <summary>
            /// Hidden from the debugger view, so the Item property is shown instead of this field
            /// and of the property.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ResolvedAssetInfo item;
            
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ResolveAssetResult))]
            [DebuggerNonUserCode]
            internal Found(ResolvedAssetInfo item)
            {
                this.item = item;
            }
            
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public ResolvedAssetInfo Item => item;
        }

        [Serializable]
        [SpecialName]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(NotFoundDebugTypeProxy))]
        public class NotFound : ResolveAssetResult
        {
            /// <summary>
            /// An option is used so that a lookup without an id can still be recorded. The ordering
            /// and equality above compare this field before the path.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpOption<Guid> _attemptedId;
            
            /// <summary>
            /// May be null. The hash treats a null path as 0, and ordinal comparison sorts null
            /// before any other string.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _attemptedPath;
            
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ResolveAssetResult))]
            [DebuggerNonUserCode]
            internal NotFound(FSharpOption<Guid> attemptedId, string attemptedPath)
            {
                _attemptedId = attemptedId;
                _attemptedPath = attemptedPath;
            }
            
            /// <summary>
            /// These lower-case property names are the names of the case's fields as the public
            /// members expose them.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public FSharpOption<Guid> attemptedId => _attemptedId;
            
            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            [DebuggerNonUserCode]
            public string attemptedPath => _attemptedPath;
        }
    }
}
