/*
 * Defines three immutable model types for the server's F# logic layer, marked through FSharp.Core
 * attributes as two records and one union. Each has structural equality, hashing, ordering and a
 * printf-based ToString. OwnerAssignment pairs an optional owner reference with an optional owner
 * view, ServerTaskMode is a two-case tag shared as singletons, and PythonExecutionSettings holds
 * seven values describing how a Python script is launched. Every field is set once in a
 * constructor and read through a getter, so instances can be shared, sorted or used as dictionary
 * keys. The Equals(object) and CompareTo(object) overloads cast and forward to the typed
 * overloads, which hold the comparison logic.
 */
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models;

/// <summary>
/// Immutable pair of optional values; either part may be None, and equality, hashing and ordering
/// all look at both parts. RequireQualifiedAccess makes F# callers name the type when using it.
/// </summary>
[global::System.Serializable]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
[global::Microsoft.FSharp.Core.RequireQualifiedAccess]
public sealed class OwnerAssignment : global::System.IEquatable<global::Morph.Server.FSLogic.Models.OwnerAssignment>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Server.FSLogic.Models.OwnerAssignment>, global::System.IComparable, global::System.Collections.IStructuralComparable
{
    /// <summary>
    /// Backing store for Owner; readonly, so an instance never changes after construction and its
    /// hash stays stable while it sits in a set or dictionary.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef> ownerRef;

    /// <summary>
    /// Field index 0 in the record layout, so Owner is the first field compared and printed.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef> Owner
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.ownerRef;
        }
    }

    /// <summary>
    /// Backing store for View; it is compared only after the owners compare equal.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView> ownerView;

    /// <summary>
    /// Field index 1, the second and last field of the record.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView> View
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.ownerView;
        }
    }

    /// <summary>
    /// Stores both options exactly as given; nothing is validated, so None for either or both is
    /// accepted.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.Models.OwnerAssignment))]
    public OwnerAssignment(global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef> owner, global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView> view)
    {
        this.ownerRef = owner;
        this.ownerView = view;
    }

    /// <summary>
    /// Formats the whole record with the %+A structured format, which prints field names alongside
    /// their values, so the output follows the Owner and View contents.
    /// </summary>
    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.OwnerAssignment, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.OwnerAssignment, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.OwnerAssignment>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by Owner first, then View. When the two owners compare unequal their result is
    /// returned at once and the views are never examined; only equal owners let View decide.
    /// </summary>
    public int CompareTo(global::Morph.Server.FSLogic.Models.OwnerAssignment obj)
    {
        // A non-null instance ranks above a null argument, which falls through to return 1.
        if (this is null)
        {
            return (!(obj is null)) ? -1 : 0;
        }
        else if (!(obj is null))
        {
            // Uses the F# generic comparer on the option itself, so two None values compare equal
            // and the Some payloads are compared structurally.
            int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.ownerRef, obj.ownerRef);
            // Any nonzero owner result is returned unchanged, not normalised to -1 or 1, so
            // callers should test only the sign.
            return ((num < 0) ? num : ((num > 0) ? num : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.ownerView, obj.ownerView)));
        }
        return 1;
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException when obj is another type; a null obj casts to
    /// null and yields 1.
    /// </summary>
    public int CompareTo(global::System.Object obj)
    {
        return this.CompareTo((global::Morph.Server.FSLogic.Models.OwnerAssignment)obj);
    }

    /// <summary>
    /// Same ordering as the typed overload, but the supplied comparer is used for both options
    /// instead of the global generic comparer.
    /// </summary>
    public int CompareTo(global::System.Object obj, global::System.Collections.IComparer comp)
    {
        // Cast rather than as, so a wrong type throws instead of being treated as null.
        global::Morph.Server.FSLogic.Models.OwnerAssignment that = (global::Morph.Server.FSLogic.Models.OwnerAssignment)obj;
        if (this is null)
        {
            return (!(that is null)) ? -1 : 0;
        }
        else if (!(that is null))
        {
            int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef>>(comp, this.ownerRef, that.ownerRef);
            return ((num < 0) ? num : ((num > 0) ? num : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView>>(comp, this.ownerView, that.ownerView)));
        }
        return 1;
    }

    /// <summary>
    /// Mixes the two field hashes one after another, View first and then Owner, so swapping the
    /// values between fields generally changes the result.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
        if (this is null)
        {
            return 0;
        }
        else
        {
            // Starting at zero means the first step adds no shift terms: with a View hash of
            // 1640531527 the first step gives 0, and the second step gives the Owner hash minus
            // 1640531527.
            int num = 0;
            // Each step adds a fixed constant, the field hash, and the previous value shifted left
            // six and right two; the int arithmetic wraps on overflow instead of throwing.
            num = (-1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView>>(comp, this.ownerView) + ((num << 6) + (num >> 2)));
            // The Owner step folds in the running value from View, so the order of these two lines
            // is part of the hash and must match across runs that compare stored hashes.
            num = (-1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef>>(comp, this.ownerRef) + ((num << 6) + (num >> 2)));
            return num;
        }
    }

    /// <summary>
    /// Forwards to the comparer overload with the F# generic equality comparer, so it agrees with
    /// Equals(OwnerAssignment) for the option payloads.
    /// </summary>
    public sealed override int GetHashCode()
    {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Structural equality through the supplied comparer; a null argument is never equal to a
    /// non-null instance.
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.OwnerAssignment obj, global::System.Collections.IEqualityComparer comp)
    {
        if (!(this is null))
        {
            if (!(obj is null))
            {
                // Short-circuits: when the owners differ the views are not compared.
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef>>(comp, this.ownerRef, obj.ownerRef) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView>>(comp, this.ownerView, obj.ownerView);
            }
            return false;
        }
        // Reached only when this is null, in which case two nulls count as equal.
        return obj is null;
    }

    /// <summary>
    /// The as cast turns an object of another type into null, so such a call returns false instead
    /// of throwing.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
        return this.Equals(obj as global::Morph.Server.FSLogic.Models.OwnerAssignment, comp);
    }

    /// <summary>
    /// Plain equality over both options using F# generic equality without a supplied comparer; used
    /// by Equals(object) and the IEquatable interface.
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.OwnerAssignment obj)
    {
        if (this is null)
        {
            return !(obj is null) ? false : true;
        }
        else if (!(obj is null))
        {
            // Both fields must match; Owner is checked first and a mismatch there skips the View
            // check.
            return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerRef>>(this.ownerRef, obj.ownerRef) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.OwnerView>>(this.ownerView, obj.ownerView);
        }
        return false;
    }

    /// <summary>
    /// Sealed so the value semantics cannot be changed by a subclass; wrong types and null give
    /// false through the as cast.
    /// </summary>
    public sealed override bool Equals(global::System.Object obj)
    {
        return this.Equals(obj as global::Morph.Server.FSLogic.Models.OwnerAssignment);
    }
}

/// <summary>
/// Two-case union stored as an integer tag: MorphProject is 0 and Python is 1. Equality, hashing
/// and ordering all use only that tag, so MorphProject sorts before Python.
/// </summary>
[global::System.Serializable]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::Microsoft.FSharp.Core.RequireQualifiedAccess]
[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
public sealed class ServerTaskMode : global::System.IEquatable<global::Morph.Server.FSLogic.Models.ServerTaskMode>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Server.FSLogic.Models.ServerTaskMode>, global::System.IComparable, global::System.Collections.IStructuralComparable
{
    /// <summary>
    /// The only state: 0 or 1 for the two declared cases; every comparison and the hash read this
    /// value.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    /// <summary>
    /// Shared instance for tag 0; the static property hands out this same object on every call.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.ServerTaskMode _unique_MorphProject = new global::Morph.Server.FSLogic.Models.ServerTaskMode(0);

    /// <summary>
    /// Internal, so outside code obtains values only through the MorphProject and Python properties
    /// and cannot create another tag value.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.Models.ServerTaskMode))]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal ServerTaskMode(int _tag)
    {
        this._tag = _tag;
    }

    /// <summary>
    /// Returns the cached singleton, so reference comparison also works between two MorphProject
    /// values obtained here.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Morph.Server.FSLogic.Models.ServerTaskMode MorphProject
    {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return global::Morph.Server.FSLogic.Models.ServerTaskMode._unique_MorphProject; }
    }

    /// <summary>
    /// True only for tag 0; the counterpart of IsPython.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsMorphProject
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._tag == 0; }
    }

    /// <summary>
    /// Shared instance for tag 1, built once with the type's static fields.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Morph.Server.FSLogic.Models.ServerTaskMode _unique_Python = new global::Morph.Server.FSLogic.Models.ServerTaskMode(1);

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public static global::Morph.Server.FSLogic.Models.ServerTaskMode Python
    {
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return global::Morph.Server.FSLogic.Models.ServerTaskMode._unique_Python; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsPython
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._tag == 1; }
    }

    /// <summary>
    /// Exposes the raw case number, 0 or 1, for switching over cases.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get { return this._tag; }
    }

    /// <summary>
    /// Feeds the DebuggerDisplay attribute on the class; it uses its own format string, separate
    /// from ToString.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.ServerTaskMode, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.ServerTaskMode, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// Prints the case with the %+A structured format, giving the case name for either tag.
    /// </summary>
    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.ServerTaskMode, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.ServerTaskMode, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.ServerTaskMode>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by tag alone: MorphProject against Python gives -1, Python against MorphProject gives
    /// 1, and equal tags give 0.
    /// </summary>
    public int CompareTo(global::Morph.Server.FSLogic.Models.ServerTaskMode obj)
    {
        if (this is null)
        {
            return (!(obj is null)) ? -1 : 0;
        }
        else if (!(obj is null))
        {
            // Both tags are read into locals and compared directly; unlike OwnerAssignment, the
            // result is always exactly -1, 0 or 1.
            int num = this._tag;
            int num2 = obj._tag;
            if (num == num2)
            {
                return 0;
            }
            return (num < num2) ? -1 : 1;
        }
        return 1;
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException for another type; null gives 1.
    /// </summary>
    public int CompareTo(global::System.Object obj)
    {
        return this.CompareTo((global::Morph.Server.FSLogic.Models.ServerTaskMode)obj);
    }

    /// <summary>
    /// The comparer argument is not consulted, because the integer tags are compared directly, so
    /// this returns the same result as the typed overload.
    /// </summary>
    public int CompareTo(global::System.Object obj, global::System.Collections.IComparer comp)
    {
        global::Morph.Server.FSLogic.Models.ServerTaskMode that = (global::Morph.Server.FSLogic.Models.ServerTaskMode)obj;
        if (this is null)
        {
            return (!(that is null)) ? -1 : 0;
        }
        else if (!(that is null))
        {
            int num = this._tag;
            int num2 = that._tag;
            if (num == num2)
            {
                return 0;
            }
            return (num < num2) ? -1 : 1;
        }
        return 1;
    }

    /// <summary>
    /// The hash is just the tag, 0 or 1, so the two cases never collide; the comparer argument is
    /// not consulted.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
        if (this is null)
        {
            return 0;
        }
        else
        {
            return this._tag;
        }
    }

    /// <summary>
    /// Same value as the comparer overload, which is the tag.
    /// </summary>
    public sealed override int GetHashCode()
    {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Equal exactly when both are non-null and carry the same tag; comp has no effect on the
    /// result.
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.ServerTaskMode obj, global::System.Collections.IEqualityComparer comp)
    {
        if (!(this is null))
        {
            if (!(obj is null))
            {
                int num = this._tag;
                int num2 = obj._tag;
                return num == num2;
            }
            return false;
        }
        return obj is null;
    }

    /// <summary>
    /// Returns false for null or any other type before forwarding to the typed comparer overload.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
        global::Morph.Server.FSLogic.Models.ServerTaskMode server = this;
        // The as cast followed by a type pattern fails for null, so a null argument yields false
        // without reaching the typed overload.
        return (obj as global::Morph.Server.FSLogic.Models.ServerTaskMode) is global::Morph.Server.FSLogic.Models.ServerTaskMode that && server.Equals(that, comp);
    }

    /// <summary>
    /// Tag equality; reached through IEquatable and Equals(object).
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.ServerTaskMode obj)
    {
        if (this is null)
        {
            return obj is null;
        }
        else if (!(obj is null))
        {
            int num = this._tag;
            int num2 = obj._tag;
            return num == num2;
        }
        return false;
    }

    /// <summary>
    /// Sealed override forwarding through an as cast, so wrong types and null give false.
    /// </summary>
    public sealed override bool Equals(global::System.Object obj)
    {
        return this.Equals(obj as global::Morph.Server.FSLogic.Models.ServerTaskMode);
    }
}

/// <summary>
/// Immutable record of the seven settings for a Python run: script path, environment type, virtual
/// environment path, working directory mode and path, argument string, and whether stdout becomes
/// status messages. Unlike the other two types it carries no RequireQualifiedAccess.
/// </summary>
[global::System.Serializable]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
public sealed class PythonExecutionSettings : global::System.IEquatable<global::Morph.Server.FSLogic.Models.PythonExecutionSettings>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.Server.FSLogic.Models.PythonExecutionSettings>, global::System.IComparable, global::System.Collections.IStructuralComparable
{
    /// <summary>
    /// Script path; the primary sort key, compared ordinally.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string scriptFilePath;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string ScriptPath
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.scriptFilePath;
        }
    }

    /// <summary>
    /// Environment type enum; the secondary sort key, compared by its underlying int value.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Morph.CSContracts.PythonEnvironmentType environmentKind;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public global::Morph.CSContracts.PythonEnvironmentType EnvironmentType
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.environmentKind;
        }
    }

    /// <summary>
    /// Virtual environment path; compared ordinally in Equals, and in ordering handled after the
    /// first two fields by SettingsComparers.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string virtualEnvironmentPath;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string VirtualEnvPath
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.virtualEnvironmentPath;
        }
    }

    /// <summary>
    /// Working directory mode enum from the contracts namespace; kept separate from the directory
    /// path stored below.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly global::Morph.CSContracts.CallPythonWorkingDirectoryMode workingDirectoryPolicy;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public global::Morph.CSContracts.CallPythonWorkingDirectoryMode WorkingDirectoryMode
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.workingDirectoryPolicy;
        }
    }

    /// <summary>
    /// Working directory path; stored as given, with no check against the mode above.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string workingFolder;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public string WorkingDirectory
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.workingFolder;
        }
    }

    /// <summary>
    /// Command-line arguments held as one string, not split into parts.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string commandArguments;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public string Arguments
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.commandArguments;
        }
    }

    /// <summary>
    /// Flag for turning stdout into status messages; the last field checked in Equals.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly bool convertStdoutToStatus;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public bool ConvertStdoutIntoStatusMessages
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
            return this.convertStdoutToStatus;
        }
    }

    /// <summary>
    /// Copies all seven values as given; null strings are accepted and stay null.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.Models.PythonExecutionSettings))]
    public PythonExecutionSettings(string scriptPath, global::Morph.CSContracts.PythonEnvironmentType environmentType, string virtualEnvPath, global::Morph.CSContracts.CallPythonWorkingDirectoryMode workingDirectoryMode, string workingDirectory, string arguments, bool convertStdoutIntoStatusMessages)
    {
        this.scriptFilePath = scriptPath;
        this.environmentKind = environmentType;
        this.virtualEnvironmentPath = virtualEnvPath;
        this.workingDirectoryPolicy = workingDirectoryMode;
        this.workingFolder = workingDirectory;
        this.commandArguments = arguments;
        this.convertStdoutToStatus = convertStdoutIntoStatusMessages;
    }

    /// <summary>
    /// Prints all seven fields with names using the %+A structured format.
    /// </summary>
    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.PythonExecutionSettings, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.PythonExecutionSettings, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Server.FSLogic.Models.PythonExecutionSettings>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by ScriptPath, then EnvironmentType, then hands the remaining fields to
    /// SettingsComparers.CompareRemainingFields. For example, with script paths a.py and b.py the
    /// result is negative and the environment type is never examined.
    /// </summary>
    public int CompareTo(global::Morph.Server.FSLogic.Models.PythonExecutionSettings obj)
    {
        if (this is null)
        {
            return (!(obj is null)) ? -1 : 0;
        }
        else if (!(obj is null))
        {
            // CompareOrdinal compares by character code and may return any negative or positive
            // number, not only -1 or 1; a null path sorts before a non-null one.
            int num = global::System.String.CompareOrdinal(this.scriptFilePath, obj.scriptFilePath);
            if (num < 0)
            {
                return num;
            }
            else
            {
                if (num > 0)
                {
                    return num;
                }
                else
                {
                    // Enum values are compared through their int values and mapped to -1, 0 or 1,
                    // so a lower environment value sorts first.
                    int num2 = ((int)this.environmentKind > (int)obj.environmentKind) ? 1 : (((int)this.environmentKind < (int)obj.environmentKind) ? -1 : 0);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    else if (num2 > 0)
                    {
                        return num2;
                    }
                    else
                    {
                        // Only reached when script path and environment type are both equal; a
                        // null comparer is passed to the helper.
                        return global::AuthorizationStateMachines.SettingsComparers.CompareRemainingFields(this, obj, null);
                    }
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException for another type; null gives 1.
    /// </summary>
    public int CompareTo(global::System.Object obj)
    {
        return this.CompareTo((global::Morph.Server.FSLogic.Models.PythonExecutionSettings)obj);
    }

    /// <summary>
    /// Follows the same path as the typed overload; the comp argument is not forwarded, and the
    /// helper receives null instead.
    /// </summary>
    public int CompareTo(global::System.Object obj, global::System.Collections.IComparer comp)
    {
        global::Morph.Server.FSLogic.Models.PythonExecutionSettings that = (global::Morph.Server.FSLogic.Models.PythonExecutionSettings)obj;
        if (this is null)
        {
            return (!(that is null)) ? -1 : 0;
        }
        else if (!(that is null))
        {
            int num = global::System.String.CompareOrdinal(this.scriptFilePath, that.scriptFilePath);
            if (num < 0)
            {
                return num;
            }
            else
            {
                if (num > 0)
                {
                    return num;
                }
                else
                {
                    int num2 = ((int)this.environmentKind > (int)that.environmentKind) ? 1 : (((int)this.environmentKind < (int)that.environmentKind) ? -1 : 0);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    else if (num2 > 0)
                    {
                        return num2;
                    }
                    else
                    {
                        // Calls the WithComparer variant of the helper, unlike the typed overload,
                        // but still with a null comparer.
                        return global::AuthorizationStateMachines.SettingsComparers.CompareRemainingFieldsWithComparer(this, that, null);
                    }
                }
            }
        }
        return 1;
    }

    /// <summary>
    /// Null gives 0; otherwise the hash comes entirely from SettingsComparers.HashFields, with null
    /// in place of the comp argument.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
        if (this is null)
        {
            return 0;
        }
        else
        {
            // Whatever HashFields returns must agree with Equals, which compares all seven fields,
            // for instances to work as dictionary keys.
            return global::AuthorizationStateMachines.SettingsComparers.HashFields(this, null);
        }
    }

    /// <summary>
    /// Delegates to the comparer overload, which ignores the comparer it receives.
    /// </summary>
    public sealed override int GetHashCode()
    {
        return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Field-by-field equality over all seven fields; comp is not used, and strings are always
    /// compared ordinally and case-sensitively.
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.PythonExecutionSettings obj, global::System.Collections.IEqualityComparer comp)
    {
        if (!(this is null))
        {
            if (!(obj is null))
            {
                // Checks run in field order and stop at the first mismatch; two null strings count
                // as equal under StringComparer.Ordinal.
                return
                    global::System.StringComparer.Ordinal.Equals(this.scriptFilePath, obj.scriptFilePath) &&
                    this.environmentKind == obj.environmentKind &&
                    global::System.StringComparer.Ordinal.Equals(this.virtualEnvironmentPath, obj.virtualEnvironmentPath) &&
                    this.workingDirectoryPolicy == obj.workingDirectoryPolicy &&
                    global::System.StringComparer.Ordinal.Equals(this.workingFolder, obj.workingFolder) &&
                    global::System.StringComparer.Ordinal.Equals(this.commandArguments, obj.commandArguments) &&
                    this.convertStdoutToStatus == obj.convertStdoutToStatus;
            }
            return false;
        }
        return obj is null;
    }

    /// <summary>
    /// Pattern match: null or another type returns false before the typed overload is reached.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
        // The type pattern rejects null, so the forwarded call always receives a non-null
        // instance.
        return (obj is global::Morph.Server.FSLogic.Models.PythonExecutionSettings that) && this.Equals(that, comp);
    }

    /// <summary>
    /// Same seven ordinal and value checks as the comparer overload; reached through IEquatable and
    /// Equals(object).
    /// </summary>
    public bool Equals(global::Morph.Server.FSLogic.Models.PythonExecutionSettings obj)
    {
        if (!(this is null))
        {
            if (!(obj is null))
            {
                // Differs from the comparer overload only in lacking the unused comp parameter, so
                // the two always agree.
                return
                    global::System.StringComparer.Ordinal.Equals(this.scriptFilePath, obj.scriptFilePath) &&
                    this.environmentKind == obj.environmentKind &&
                    global::System.StringComparer.Ordinal.Equals(this.virtualEnvironmentPath, obj.virtualEnvironmentPath) &&
                    this.workingDirectoryPolicy == obj.workingDirectoryPolicy &&
                    global::System.StringComparer.Ordinal.Equals(this.workingFolder, obj.workingFolder) &&
                    global::System.StringComparer.Ordinal.Equals(this.commandArguments, obj.commandArguments) &&
                    this.convertStdoutToStatus == obj.convertStdoutToStatus;
            }
            return false;
        }
        return obj is null;
    }

    /// <summary>
    /// Sealed override; the as cast turns wrong types into null, which the typed overload answers
    /// with false.
    /// </summary>
    public sealed override bool Equals(global::System.Object obj)
    {
        return this.Equals(obj as global::Morph.Server.FSLogic.Models.PythonExecutionSettings);
    }
}
