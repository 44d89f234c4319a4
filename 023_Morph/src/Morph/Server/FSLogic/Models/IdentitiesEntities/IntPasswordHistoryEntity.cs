/*
 * Holds one stored password hash for a user and the time it was set, with value equality, ordering
 * and hashing over all three fields in the manner of an F# record. Ordering goes by user id, then
 * ordinal hash text, then timestamp. Equality and hashing use the same fields, so equal entities
 * hash alike.
 */
namespace Morph.Server.FSLogic.Models.IdentitiesEntities;

using System;
using System.Collections;
using Microsoft.FSharp.Core;

[Serializable]
public sealed class IntPasswordHistoryEntity :
    IEquatable<IntPasswordHistoryEntity>,
    IStructuralEquatable,
    IComparable<IntPasswordHistoryEntity>,
    IComparable,
    IStructuralComparable
{
    internal UserId userId;
    internal string passwordHash;
    internal DateTime setAt;

    public UserId UserId => userId;

    public string PasswordHash => passwordHash;

    public DateTime SetAt => setAt;

    public IntPasswordHistoryEntity(UserId userId, string passwordHash, DateTime setAt)
    {
        this.userId = userId;
        this.passwordHash = passwordHash;
        this.setAt = setAt;
    }

    public override string ToString()
    {
        // Uses F# sprintf with the %+A structured format, so the text is built from the field
        // values rather than a hand-written layout.
        var format = new PrintfFormat<FSharpFunc<IntPasswordHistoryEntity, string>, Unit, string, string, IntPasswordHistoryEntity>("%+A");
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<IntPasswordHistoryEntity, string>>(format).Invoke(this);
    }

    public int CompareTo(IntPasswordHistoryEntity obj)
    {
        // Null sorts first, so any instance compares greater than null and returns 1.
        if (obj == null)
        {
            return 1;
        }

        int result = userId.CompareTo(obj.userId, LanguagePrimitives.GenericComparer);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(passwordHash, obj.passwordHash);
        if (result != 0)
        {
            return result;
        }

        return DateTime.Compare(setAt, obj.setAt);
    }

    public int CompareTo(object obj)
    {
        // A non-entity argument makes the cast throw, while null casts to null and yields 1.
        return CompareTo((IntPasswordHistoryEntity)obj);
    }

    /// <summary>
    /// Same ordering as the typed CompareTo, except that user ids are compared with the caller's
    /// comparer instead of the generic F# one.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        var other = (IntPasswordHistoryEntity)obj;
        if (other == null)
        {
            return 1;
        }

        int result = userId.CompareTo(other.userId, comp);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(passwordHash, other.passwordHash);
        if (result != 0)
        {
            return result;
        }

        return DateTime.Compare(setAt, other.setAt);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        int hash = 0;
        // Fields are mixed in the order setAt, passwordHash, userId, each folded into shifted
        // copies of the running hash. Because hash starts at 0, the first step is just the
        // constant plus the hash of setAt.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, setAt) + ((hash << 6) + (hash >> 2)));
        // The password hash ignores comp and uses the string's own hash code, with null mapping to
        // 0.
        int passwordHashCode = passwordHash == null ? 0 : passwordHash.GetHashCode();
        hash = -1640531527 + (passwordHashCode + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (userId.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        return hash;
    }

    public override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(IntPasswordHistoryEntity obj, IEqualityComparer comp)
    {
        if (obj == null)
        {
            return false;
        }

        // string.Equals is ordinal and accepts nulls, so two entities whose hashes are both null
        // still match.
        return userId.Equals(obj.userId, comp)
            && string.Equals(passwordHash, obj.passwordHash)
            && DateTime.Equals(setAt, obj.setAt);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        // The as cast gives null for null or for another type, so the result is false rather than
        // an exception.
        var other = obj as IntPasswordHistoryEntity;
        if (other != null)
        {
            return Equals(other, comp);
        }

        return false;
    }

    public bool Equals(IntPasswordHistoryEntity obj)
    {
        if (obj == null)
        {
            return false;
        }

        return userId.Equals(obj.userId)
            && string.Equals(passwordHash, obj.passwordHash)
            && DateTime.Equals(setAt, obj.setAt);
    }

    public override bool Equals(object obj)
    {
        var other = obj as IntPasswordHistoryEntity;
        if (other != null)
        {
            return Equals(other);
        }

        return false;
    }
}
