/*
 * Holds a user name, a pack name and tags as an F# record with value equality, ordering and
 * hashing. The constructor sets the three fields, and read-only properties expose them. Comparison
 * and equality both check the fields in the same order: userName, then packName, then tags. They
 * stop at the first field that differs. Both use ordinal string rules, so any two instances that
 * compare to 0 are also equal and give the same hash.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicenses
{
    /// <summary>
    /// The record mapping and the field indexes on the properties let F# code see this type as a
    /// record with fields in the order 0, 1, 2.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class AddUserDbDataRequest : IEquatable<AddUserDbDataRequest>, IStructuralEquatable, IComparable<AddUserDbDataRequest>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string userName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string packName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string tags;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string UserName => userName;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string PackName => packName;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Tags => tags;

        public AddUserDbDataRequest(string userName, string packName, string tags)
        {
            this.userName = userName;
            this.packName = packName;
            this.tags = tags;
        }

        public override string ToString()
        {
            // Uses F# printf with the %+A format, which prints the record's field names next to
            // their values.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<AddUserDbDataRequest, string>, Unit, string, string, AddUserDbDataRequest>("%+A")).Invoke(this);
        }

        public int CompareTo(AddUserDbDataRequest obj)
        {
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            // CompareOrdinal returns the character-code difference, so the result can be any
            // negative or positive number, not only -1 or 1; for example "a" against "c" gives a
            // negative value, and packName is then never checked.
            int num1 = string.CompareOrdinal(userName, obj.userName);
            if (num1 < 0)
                return num1;
            if (num1 > 0)
                return num1;
            int num2 = string.CompareOrdinal(packName, obj.packName);
            if (num2 < 0)
                return num2;
            if (num2 > 0)
                return num2;
            // Two null tags compare as 0, and a null tag sorts before any non-null tag.
            return string.CompareOrdinal(tags, obj.tags);
        }

        public int CompareTo(object obj)
        {
            // A null argument passes the cast and yields 1; an argument of any other type throws
            // InvalidCastException.
            return CompareTo((AddUserDbDataRequest)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The cast runs before the null checks, so an argument of the wrong type throws here.
            AddUserDbDataRequest userDbDataRequest = (AddUserDbDataRequest)obj;
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            int num1 = string.CompareOrdinal(userName, userDbDataRequest.userName);
            if (num1 < 0)
                return num1;
            if (num1 > 0)
                return num1;
            int num2 = string.CompareOrdinal(packName, userDbDataRequest.packName);
            // Gives the same result as the typed CompareTo: the first non-zero ordinal difference,
            // else the tags comparison.
            return num2 < 0 ? num2 : num2 > 0 ? num2 : string.CompareOrdinal(tags, userDbDataRequest.tags);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            int num = 0;
            // The fields are folded in reverse order, tags first and userName last. Each step adds
            // the field's hash (0 for null) to the running value shifted left 6 plus the running
            // value shifted right 2, then adds the fixed constant.
            num = -1640531527 + ((tags != null ? tags.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((packName != null ? packName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((userName != null ? userName.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override sealed int GetHashCode()
        {
            // The structural overload never reads its comparer, so both GetHashCode overloads
            // return the same value.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
                return obj == null;
            // A null argument or one of another type gives false.
            if (!(obj is AddUserDbDataRequest))
                return false;
            AddUserDbDataRequest equalityComparerobj = (AddUserDbDataRequest)obj;
            return string.Equals(userName, equalityComparerobj.userName) && string.Equals(packName, equalityComparerobj.packName) && string.Equals(tags, equalityComparerobj.tags);
        }

        public bool Equals(AddUserDbDataRequest obj)
        {
            if (this == null)
                return obj == null;
            // A null argument gives false. Two null strings in the same field count as equal.
            return obj != null && (string.Equals(userName, obj.userName) && string.Equals(packName, obj.packName)) && string.Equals(tags, obj.tags);
        }

        public override sealed bool Equals(object obj)
        {
            // Tests the type with an as-cast, so null and other types give false without throwing.
            AddUserDbDataRequest equalityComparerobj = obj as AddUserDbDataRequest;
            return equalityComparerobj != null ? Equals(equalityComparerobj) : false;
        }
    }
}
