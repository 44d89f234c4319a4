/*
 * Carries a pack name and tags as an F# record with value equality, ordering and hashing.
 * Comparison and equality look at packName first and at tags only when the pack names match, both
 * using ordinal string rules. The hash combines the same two fields, so instances that are equal
 * also compare to 0 and hash the same.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicenses
{
    /// <summary>
    /// RequireQualifiedAccess makes F# code write the type name before its field labels.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class UpdateUserDbDataRequest : IEquatable<UpdateUserDbDataRequest>, IStructuralEquatable, IComparable<UpdateUserDbDataRequest>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string packName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string tags;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string PackName => packName;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Tags => tags;

        public UpdateUserDbDataRequest(string packName, string tags)
        {
            this.packName = packName;
            this.tags = tags;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<UpdateUserDbDataRequest, string>, Unit, string, string, UpdateUserDbDataRequest>("%+A")).Invoke(this);
        }

        public int CompareTo(UpdateUserDbDataRequest obj)
        {
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            // Returns the ordinal character difference of the pack names when they differ; for
            // example "b" against "a" gives a positive value and tags is skipped.
            int num1 = string.CompareOrdinal(packName, obj.packName);
            if (num1 < 0)
                return num1;
            if (num1 > 0)
                return num1;
            // Null tags on both sides compare as 0, and a null tag sorts before a non-null one.
            return string.CompareOrdinal(tags, obj.tags);
        }

        public int CompareTo(object obj)
        {
            // A null argument yields 1; an argument of another type throws InvalidCastException.
            return CompareTo((UpdateUserDbDataRequest)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The cast runs before the null checks, so an argument of the wrong type throws here.
            UpdateUserDbDataRequest userDbDataRequest = (UpdateUserDbDataRequest)obj;
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            int num = string.CompareOrdinal(packName, userDbDataRequest.packName);
            // A non-zero pack-name difference is returned as is, and only a zero result passes on
            // to the tags comparison, the same as in the typed overload.
            return num != 0 ? num : string.CompareOrdinal(tags, userDbDataRequest.tags);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            int num = 0;
            // Tags is folded in first and packName second. Each step shifts the running value left
            // 6 and right 2, adds the field's hash (0 for null) and adds the fixed constant.
            num = -1640531527 + ((tags != null ? tags.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((packName != null ? packName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override sealed int GetHashCode()
        {
            // The structural overload does not consult its comparer, so both overloads return one
            // value.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
                return obj == null;
            // A null argument or one of another type gives false.
            if (!(obj is UpdateUserDbDataRequest))
                return false;
            UpdateUserDbDataRequest equalityComparerobj = (UpdateUserDbDataRequest)obj;
            return string.Equals(packName, equalityComparerobj.packName) && string.Equals(tags, equalityComparerobj.tags);
        }

        public bool Equals(UpdateUserDbDataRequest obj)
        {
            if (this == null)
                return obj == null;
            // A null argument gives false, and tags is compared only when the pack names are
            // equal.
            return obj != null && string.Equals(packName, obj.packName) && string.Equals(tags, obj.tags);
        }

        public override sealed bool Equals(object obj)
        {
            // The as-cast turns null and foreign types into false rather than an exception.
            UpdateUserDbDataRequest equalityComparerobj = obj as UpdateUserDbDataRequest;
            return equalityComparerobj != null ? Equals(equalityComparerobj) : false;
        }
    }
}
