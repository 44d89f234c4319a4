/*
 * Represents a named partition, or the empty None value. Identity is decided by kind plus an
 * ordinal case-insensitive name. Equals, GetHashCode and the == and != operators all follow that
 * rule, so display names never affect equality. FindPartitionByName matches names the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.FileManager;

public class Partition : IEquatable<Partition>
{
    /// <summary>
    /// Unique name of the partition
    /// </summary>
    public string Name => m_name;
    public string DisplayName => m_displayName;
    public string PartitionDisplayName => m_partitionDisplayName;

    private readonly string m_name;
    private readonly string m_displayName;
    private readonly string m_partitionDisplayName;

    /// <summary>
    /// Built through the private constructor, so its kind is None; a named partition with an empty
    /// name still differs from it because the kind is compared.
    /// </summary>
    public static readonly Partition None = new Partition(string.Empty, string.Empty, PartitionKind.None);

    public Partition(string name, string partitionDisplayName)
        : this(name, name, partitionDisplayName)
    { }

    /// <summary>
    /// The initializer leaves both public constructors at Named; only the private constructor
    /// overwrites it.
    /// </summary>
    private readonly PartitionKind m_type = PartitionKind.Named;
    public Partition(string name, string displayName, string partitionDisplayName)
    {
        m_name = name;
        m_displayName = displayName;
        m_partitionDisplayName = partitionDisplayName;
    }

    private Partition(string name, string partitionDisplayName, PartitionKind type)
    {
        m_name = name;
        m_displayName  = name;
        m_partitionDisplayName = partitionDisplayName;
        m_type = type;
    }

    public static Partition FindPartitionByName(IEnumerable<Partition> partitions, string partitionName)
    {
        // SingleOrDefault returns null when nothing matches and throws InvalidOperationException
        // when two partitions match, for example "Data" and "DATA".
        return partitions.SingleOrDefault(p => EqualInvariant(p.Name, partitionName));
    }

    private static bool EqualInvariant(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    #region IEquatable implementation

    public bool Equals(Partition other)
    {
        if (ReferenceEquals(other, null))
            return false;
        if (ReferenceEquals(this, other))
            return true;
        return m_type == other.m_type && EqualInvariant(Name, other.Name);
    }

    #endregion

    #region Object overrides

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(obj, null))
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // Requires the exact runtime type, so an instance of a derived class never equals a plain
        // Partition here.
        if (obj.GetType() != GetType())
            return false;
        return Equals((Partition)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = (int)m_type;
            // Uses the same case-insensitive comparer as Equals, so "Data" and "DATA" hash alike;
            // unchecked lets the multiply wrap on overflow.
            hashCode = (hashCode * 397) ^ (Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0);
            return hashCode;
        }
    }

    #endregion

    #region Equality operators

    public static bool operator ==(Partition left, Partition right)
    {
        // Static object.Equals treats two nulls as equal and otherwise reaches the overridden
        // Equals.
        return Equals(left, right);
    }

    public static bool operator !=(Partition left, Partition right)
    {
        return !Equals(left, right);
    }
    #endregion

    private enum PartitionKind
    {
        None = 0,
        Named = 1
    }
}
