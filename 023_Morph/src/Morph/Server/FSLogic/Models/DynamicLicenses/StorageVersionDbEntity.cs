/*
 * Pairs a name with an integer version as an F# record with value equality, ordering and hashing.
 * Ordering is ordinal on name first and falls back to a numeric comparison of version only when
 * the names match. Equality checks the same two fields in the same order, so equal instances
 * compare to 0 and hash alike.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.DynamicLicenses
{
    /// <summary>
    /// RequireQualifiedAccess makes F# code write the type name in front of its field labels.
    /// </summary>
    [Serializable]
    [RequireQualifiedAccess]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class StorageVersionDbEntity : IEquatable<StorageVersionDbEntity>, IStructuralEquatable, IComparable<StorageVersionDbEntity>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int version;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Name => name;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Version => version;

        public StorageVersionDbEntity(string name, int version)
        {
            this.name = name;
            this.version = version;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<StorageVersionDbEntity, string>, Unit, string, string, StorageVersionDbEntity>("%+A")).Invoke(this);
        }

        public int CompareTo(StorageVersionDbEntity obj)
        {
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            // A difference in name decides the result by its ordinal character difference,
            // whatever the versions are.
            int num1 = string.CompareOrdinal(name, obj.name);
            if (num1 < 0)
                return num1;
            if (num1 > 0)
                return num1;
            int num2 = version;
            int num3 = obj.version;
            // Versions are compared directly rather than subtracted, so the result is -1, 0 or 1;
            // for example 2 against 5 gives -1.
            return num2 < num3 ? -1 : (num2 > num3 ? 1 : 0);
        }

        public int CompareTo(object obj)
        {
            // A null argument yields 1; an argument of any other type throws InvalidCastException.
            return CompareTo((StorageVersionDbEntity)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The cast happens before the null checks, so an argument of the wrong type throws
            // here.
            StorageVersionDbEntity versionDbEntity = (StorageVersionDbEntity)obj;
            if (this == null)
                return obj == null ? 0 : -1;
            if (obj == null)
                return 1;
            int num1 = string.CompareOrdinal(name, versionDbEntity.name);
            if (num1 < 0)
                return num1;
            if (num1 > 0)
                return num1;
            int num2 = version;
            int num3 = versionDbEntity.version;
            return num2 < num3 ? -1 : (num2 > num3 ? 1 : 0);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
                return 0;
            int num = 0;
            // The version is folded in first and the name second. The int value itself serves as
            // the version's hash, and a null name adds 0.
            num = -1640531527 + (version + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((name != null ? name.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            return num;
        }

        public override sealed int GetHashCode()
        {
            // The structural overload ignores its comparer, so both GetHashCode overloads agree.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
                return obj == null;
            if (!(obj is StorageVersionDbEntity))
                return false;
            StorageVersionDbEntity equalityComparerobj = (StorageVersionDbEntity)obj;
            // The version is compared only when the names are ordinally equal.
            if (string.Equals(name, equalityComparerobj.name))
                return version == equalityComparerobj.version;
            return false;
        }

        public bool Equals(StorageVersionDbEntity obj)
        {
            if (this == null)
                return obj == null;
            // Returns false for a null argument or a different name before it reads the version.
            if (obj == null || !string.Equals(name, obj.name))
                return false;
            return version == obj.version;
        }

        public override sealed bool Equals(object obj)
        {
            // Null and other types give false with no exception.
            StorageVersionDbEntity equalityComparerobj = obj as StorageVersionDbEntity;
            return equalityComparerobj != null ? Equals(equalityComparerobj) : false;
        }
    }
}
