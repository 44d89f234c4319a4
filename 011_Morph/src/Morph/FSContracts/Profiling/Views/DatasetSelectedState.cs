/*
 * Wraps an array of field states as an immutable F# record with structural equality, hashing and
 * formatting; the equality and hash overloads all compare or hash that single array through the F#
 * generic comparison helpers.
 */
namespace Morph.FSContracts.Profiling.Views;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using Microsoft.FSharp.Core;


[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class DatasetSelectedState : IEquatable<DatasetSelectedState>, IStructuralEquatable
{
    /// <summary>
    /// Backing store for FieldStates; hidden from the debugger so only the property shows.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FieldSelectedState[] StoredFieldStates;

    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSelectedState))]
    public DatasetSelectedState(FieldSelectedState[] fieldStates) {
        // Keeps the caller's array reference, so later edits to that array show through in
        // equality, hashing and printing.
        this.StoredFieldStates = fieldStates;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public FieldSelectedState[] FieldStates
    {
        [DebuggerNonUserCode]
        get{
            return StoredFieldStates;
        }
    }
    
    public override string ToString() {
        // Formats with the F# "%+A" pattern, which prints the record including its field name.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetSelectedState, string>>(
            new PrintfFormat<FSharpFunc<DatasetSelectedState, string>, Unit, string, string, DatasetSelectedState>("%+A")).Invoke(this);
    }

    public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
            int num = 0;
            // num starts at 0, so the shift term is 0 and the result is -1640531527 plus the
            // array's hash under comp.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FieldSelectedState[]>(comp, StoredFieldStates) + (((num << 6) + (num >> 2))));
            return num;
        }
        return 0;
    }

    public sealed override int GetHashCode() {
        // Delegates to the comparer overload so both hash paths agree with Equals.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(DatasetSelectedState obj, IEqualityComparer comp) {
        if (this != null) {
            if (obj != null) {
                // Arrays are compared element by element through comp, not by reference.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FieldSelectedState[]>(comp, StoredFieldStates, obj.StoredFieldStates);
            }
            return false;
        }
        return !(obj != null);
    }

    public bool Equals(object obj, IEqualityComparer comp) {
        // Any object that is not a DatasetSelectedState, including null, gives false.
        DatasetSelectedState datasetSelectedState = obj as DatasetSelectedState;
        if (datasetSelectedState != null) {
            return Equals(datasetSelectedState, comp);
        }
        return false;
    }

    public bool Equals(DatasetSelectedState obj) {
        if (this != null) {
            if (obj != null) {
                // Compares the two arrays structurally, element by element, without a supplied
                // comparer.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FieldSelectedState[]>(StoredFieldStates, obj.StoredFieldStates);
            }
            return false;
        }
        return !(obj != null);
    }

    public sealed override bool Equals(object obj) {
        DatasetSelectedState datasetSelectedState = obj as DatasetSelectedState;
        if (datasetSelectedState != null) {
            return Equals(datasetSelectedState);
        }
        return false;
    }
}
