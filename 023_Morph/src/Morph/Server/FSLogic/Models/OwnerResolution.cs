/*
 * Models the outcome of deciding an owner as one of two cases: Resolved, which carries an optional
 * OwnerRef, or Invalid, which carries an error string. Values are built through NewResolved and
 * NewInvalid and read through IsValid, Owner and Error, or by testing the case type. Tag numbers
 * the cases 0 and 1, and equality, ordering and hashing first separate values by case before
 * looking at the payload. A Resolved with no owner is valid and distinct from Invalid, so callers
 * reading Owner must check IsValid to tell the two apart.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Morph.Server.FSLogic.Models;

/// <summary>
/// Deterministic resolution of who is recorded as last modifier, with an explicit invalid case (e.g. empty input).
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[RequireQualifiedAccess]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class OwnerResolution : IEquatable<OwnerResolution>, IStructuralEquatable, IComparable<OwnerResolution>, IComparable, IStructuralComparable
{
    /// <summary>
    /// The constructor is internal, so code outside the assembly cannot add further cases. Tag and
    /// the casts below treat every instance that is not Invalid as Resolved.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OwnerResolution))]
    [DebuggerNonUserCode]
    internal OwnerResolution()
    {
    }

    /// <summary>
    /// Accepts null, which is F# None, for the owner. The result still counts as valid and has Tag
    /// 0.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    [DebuggerNonUserCode]
    public static OwnerResolution NewResolved(FSharpOption<OwnerRef> _owner)
    {
        return new Resolved(_owner);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsResolved
    {
        [DebuggerNonUserCode] get
        {
            return this is Resolved;
        }
    }

    /// <summary>
    /// Keeps the error string as given, including null, and Error returns it unchanged.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static OwnerResolution NewInvalid(string _error)
    {
        return new Invalid(_error);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsInvalid
    {
        [DebuggerNonUserCode] get
        {
            return this is Invalid;
        }
    }

    /// <summary>
    /// Any instance that is not Invalid gets 0, and Invalid gets 1. The comparisons subtract tags,
    /// so the numeric order here is the sort order of the cases.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
        [DebuggerNonUserCode] get
        {
            int num;
            if (!(this is Invalid))
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            return num;
        }
    }

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
        // Supplies the text for the DebuggerDisplay attribute on the union and on both case
        // classes.
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OwnerResolution, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OwnerResolution, string>, Unit, string, string, OwnerResolution>("%+A")).Invoke(this);
    }

    /// <summary>
    /// When the cases differ, this returns the tag difference, so Resolved against Invalid gives 0
    /// - 1 = -1 and every Resolved sorts before every Invalid. When both are Resolved, it compares
    /// the owner options with F# generic comparison, which uses OwnerRef's field ordering when both
    /// hold an owner.
    /// </summary>
    public int CompareTo(OwnerResolution obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (this.Tag == obj.Tag)
                {
                    if (this is Resolved resolved1)
                    {
                        Resolved resolved2 = (Resolved)obj;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, resolved1._owner, resolved2._owner);
                    }
                    // Both values are Invalid here, because the tags matched and this is not
                    // Resolved. The errors are compared ordinally.
                    Invalid invalid1 = (Invalid)this;
                    Invalid invalid2 = (Invalid)obj;
                    return string.CompareOrdinal(invalid1._error, invalid2._error);
                }
                else
                {
                    return this.Tag - obj.Tag;
                }
            }
            return 1;
        }
        if (obj != null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// A non-null argument that is not an OwnerResolution makes this cast throw
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((OwnerResolution)obj);
    }

    /// <summary>
    /// Same case-then-payload order as the typed overload, but comp is passed into the owner
    /// comparison. Error strings are still compared ordinally.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        OwnerResolution ownerResolution = (OwnerResolution)obj;
        if (this != null)
        {
            if (ownerResolution != null)
            {
                if (this.Tag == ownerResolution.Tag)
                {
                    if (this is Resolved resolved1)
                    {
                        Resolved resolved2 = (Resolved)ownerResolution;
                        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, resolved1._owner, resolved2._owner);
                    }
                    Invalid invalid1 = (Invalid)this;
                    Invalid invalid2 = (Invalid)ownerResolution;
                    return string.CompareOrdinal(invalid1._error, invalid2._error);
                }
                return this.Tag - ownerResolution.Tag;
            }
            return 1;
        }
        if (ownerResolution != null)
        {
            return -1;
        }
        return 0;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        if (this != null)
        {
            // Resolved starts the fold at 0 and Invalid starts at 1, so the case feeds into the
            // hash. Each case then mixes in its single payload with the same add-and-shift step
            // that OwnerRef uses. The owner is hashed through comp, and a null error adds 0.
            int num = 0;
            if (this is Resolved)
            {
                Resolved resolved = (Resolved)this;
                num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, resolved._owner) + ((num << 6) + (num >> 2)));
                return num;
            }
            Invalid invalid = (Invalid)this;
            num = 1;
            string obj = invalid._error;
            num = -1640531527 + ((obj == null ? 0 : obj.GetHashCode()) + ((num << 6) + (num >> 2)));
            return num;
        }
        return 0;
    }

    /// <summary>
    /// Uses the F# generic equality comparer, keeping hashes consistent with Equals(object).
    /// </summary>
    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Different cases are never equal. For Resolved, the owner options are compared through comp;
    /// for Invalid, the errors are compared with ordinal string equality.
    /// </summary>
    public bool Equals(OwnerResolution obj, IEqualityComparer comp)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (this.Tag == obj.Tag)
                {
                    if (this is Resolved resolved1)
                    {
                        Resolved resolved2 = (Resolved)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, resolved1._owner, resolved2._owner);
                    }
                    Invalid invalid1 = (Invalid)this;
                    Invalid invalid2 = (Invalid)obj;
                    return string.Equals(invalid1._error, invalid2._error);
                }
                return false;
            }
            return false;
        }
        return obj == null;
    }

    /// <summary>
    /// Any argument that is not an OwnerResolution, including null, gives false.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
        OwnerResolution ownerResolution = obj as OwnerResolution;
        if (ownerResolution != null)
        {
            return Equals(ownerResolution, comp);
        }
        return false;
    }

    /// <summary>
    /// True for every Resolved, including one whose owner is None. Only the Invalid case is false.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (!(this is Invalid))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns the Resolved payload, which may itself be None. Invalid also returns None, so a None
    /// here does not by itself mean the result was invalid.
    /// </summary>
    public FSharpOption<OwnerRef> Owner
    {
        get
        {
            if (!(this is Invalid))
            {
                return ((Resolved)this)._owner;
            }
            return null;
        }
    }

    /// <summary>
    /// Returns null for Resolved. For Invalid it returns whatever string was stored, which may also
    /// be null, so a null Error alone does not prove the result is Resolved.
    /// </summary>
    public string Error
    {
        get
        {
            if (!(this is Invalid))
            {
                return null;
            }
            return ((Invalid)this)._error;
        }
    }

    /// <summary>
    /// Compares the owner options with F# equivalence-relation equality, which applies OwnerRef
    /// equality when both sides hold an owner. Errors are compared ordinally.
    /// </summary>
    public bool Equals(OwnerResolution obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (this.Tag == obj.Tag)
                {
                    if (this is Resolved resolved1)
                    {
                        Resolved resolved2 = (Resolved)obj;
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(resolved1._owner, resolved2._owner);
                    }
                    Invalid invalid1 = (Invalid)this;
                    Invalid invalid2 = (Invalid)obj;
                    return string.Equals(invalid1._error, invalid2._error);
                }
                return false;
            }
            return false;
        }
        return obj == null;
    }

    /// <summary>
    /// Sealed, and gives false for null or for any object that is not an OwnerResolution.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        OwnerResolution ownerResolution = obj as OwnerResolution;
        if (ownerResolution != null)
        {
            return Equals(ownerResolution);
        }
        return false;
    }

    /// <summary>
    /// Case 0, built only through NewResolved. Its single owner option is readonly and set once in
    /// the constructor.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(ResolvedDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Resolved : OwnerResolution
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly FSharpOption<OwnerRef> _owner;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OwnerResolution))]
        [DebuggerNonUserCode]
        internal Resolved(FSharpOption<OwnerRef> _owner)
            : base()
        {
            this._owner = _owner;
        }

        /// <summary>
        /// Exposes the same value as the base Owner property, but is reachable only on an instance
        /// already known to be Resolved.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public FSharpOption<OwnerRef> owner
        {
            [DebuggerNonUserCode]
            get
            {
                return _owner;
            }
        }
    }

    /// <summary>
    /// Case 1, built only through NewInvalid. Its error string is readonly and set once in the
    /// constructor.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(InvalidDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Invalid : OwnerResolution
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string _error;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OwnerResolution))]
        [DebuggerNonUserCode]
        internal Invalid(string _error)
            : base()
        {
            this._error = _error;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public string error
        {
            [DebuggerNonUserCode]
            get
            {
                return _error;
            }
        }
    }

    /// <summary>
    /// Named by the DebuggerTypeProxy on Resolved, so the debugger shows an owner member in place
    /// of the hidden backing field.
    /// </summary>
    [SpecialName]
    internal class ResolvedDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Resolved _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OwnerResolution))]
        [DebuggerNonUserCode]
        public ResolvedDebugView(Resolved obj)
        {
            _obj = obj;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public FSharpOption<OwnerRef> owner
        {
            [DebuggerNonUserCode]
            get
            {
                return _obj._owner;
            }
        }
    }

    /// <summary>
    /// Named by the DebuggerTypeProxy on Invalid, so the debugger shows an error member in place of
    /// the hidden backing field.
    /// </summary>
    [SpecialName]
    internal class InvalidDebugView
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Invalid _obj;

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OwnerResolution))]
        [DebuggerNonUserCode]
        public InvalidDebugView(Invalid obj)
        {
            _obj = obj;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public string error
        {
            [DebuggerNonUserCode]
            get
            {
                return _obj._error;
            }
        }
    }
}
