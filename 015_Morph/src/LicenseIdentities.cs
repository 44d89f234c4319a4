// Hashed identities the licence keys and rules are matched against (beside CommandLineIdentity in
// src/FetchResult.cs): the desktop account and the command-line worker's machine.
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

/// <summary>
/// Hashed identity of a desktop account: its account name and domain. Record with F# structural equality and ordinal ordering over its
/// fields in declaration order.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
internal sealed class AccountId : IEquatable<AccountId>, IStructuralEquatable, IComparable<AccountId>, IComparable, IStructuralComparable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedAccount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedDomain;

    /// <summary>
    /// Takes values that are already hashed. Use Create to hash raw names.
    /// </summary>
    internal AccountId(string hashedAccount, string hashedDomain)
    {
        HashedAccount = hashedAccount;
        HashedDomain = hashedDomain;
    }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    internal string AccountHash => HashedAccount;

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    internal string DomainHash => HashedDomain;

    /// <summary>
    /// Each name is lower-cased with the invariant culture before hashing, as CommandLineIdentity
    /// does, so names that differ only in case give the same identity. A null name throws.
    /// </summary>
    internal static AccountId Create(string accountName, string domainName)
    {
        var murMurHash3 = new Morph.DataServices.MurMurHash3();
        return new AccountId(murMurHash3.ComputeHash(accountName.ToLowerInvariant()), murMurHash3.ComputeHash(domainName.ToLowerInvariant()));
    }

    internal static AccountId From(string accountName, string domainName) => Create(accountName, domainName);

    /// <summary>
    /// The token validator (LicenseValidator.IsLicenseMatch) matches a token's account and domain
    /// against an on-premises pair (onprem, account) and an online pair (online, tenant). The
    /// environment gives one account name and one domain, so both pairs are these two hashes.
    /// </summary>
    internal string onprem => HashedAccount;

    internal string account => HashedDomain;

    internal string online => HashedAccount;

    internal string tenant => HashedDomain;

    public override string ToString() => "{ HashedAccount = " + HashedAccount + "; HashedDomain = " + HashedDomain + " }";

    /// <summary>
    /// Ordinal order of the first field, then the second; a null argument sorts first.
    /// </summary>
    public int CompareTo(AccountId obj)
    {
        if (obj == null)
        {
            return 1;
        }
        int num = string.CompareOrdinal(HashedAccount, obj.HashedAccount);
        return num != 0 ? num : string.CompareOrdinal(HashedDomain, obj.HashedDomain);
    }

    public int CompareTo(object obj) => CompareTo((AccountId)obj);

    public int CompareTo(object obj, IComparer comp) => CompareTo((AccountId)obj);

    public int GetHashCode(IEqualityComparer comp)
    {
        int num = 0;
        num = -1640531527 + ((HashedDomain == null ? 0 : HashedDomain.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((HashedAccount == null ? 0 : HashedAccount.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
    }

    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public bool Equals(AccountId obj) => obj != null && string.Equals(HashedAccount, obj.HashedAccount) && string.Equals(HashedDomain, obj.HashedDomain);

    public bool Equals(object obj, IEqualityComparer comp) => obj is AccountId other && Equals(other);

    public sealed override bool Equals(object obj) => obj is AccountId other && Equals(other);
}

/// <summary>
/// Hashed identity of a command-line worker: its machine name and worker GUID. Record with F# structural equality and ordinal ordering over its
/// fields in declaration order.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
internal sealed class MachineIdentity : IEquatable<MachineIdentity>, IStructuralEquatable, IComparable<MachineIdentity>, IComparable, IStructuralComparable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedMachine;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedGuid;

    /// <summary>
    /// Takes values that are already hashed. Use Create to hash raw names.
    /// </summary>
    internal MachineIdentity(string hashedMachine, string hashedGuid)
    {
        HashedMachine = hashedMachine;
        HashedGuid = hashedGuid;
    }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    internal string MachineHash => HashedMachine;

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    internal string GuidHash => HashedGuid;

    /// <summary>
    /// Each name is lower-cased with the invariant culture before hashing, as CommandLineIdentity
    /// does, so names that differ only in case give the same identity. A null name throws.
    /// </summary>
    internal static MachineIdentity Create(string machineName, string workerGuid)
    {
        var murMurHash3 = new Morph.DataServices.MurMurHash3();
        return new MachineIdentity(murMurHash3.ComputeHash(machineName.ToLowerInvariant()), murMurHash3.ComputeHash(workerGuid.ToLowerInvariant()));
    }

    public override string ToString() => "{ HashedMachine = " + HashedMachine + "; HashedGuid = " + HashedGuid + " }";

    /// <summary>
    /// Ordinal order of the first field, then the second; a null argument sorts first.
    /// </summary>
    public int CompareTo(MachineIdentity obj)
    {
        if (obj == null)
        {
            return 1;
        }
        int num = string.CompareOrdinal(HashedMachine, obj.HashedMachine);
        return num != 0 ? num : string.CompareOrdinal(HashedGuid, obj.HashedGuid);
    }

    public int CompareTo(object obj) => CompareTo((MachineIdentity)obj);

    public int CompareTo(object obj, IComparer comp) => CompareTo((MachineIdentity)obj);

    public int GetHashCode(IEqualityComparer comp)
    {
        int num = 0;
        num = -1640531527 + ((HashedGuid == null ? 0 : HashedGuid.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((HashedMachine == null ? 0 : HashedMachine.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
    }

    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public bool Equals(MachineIdentity obj) => obj != null && string.Equals(HashedMachine, obj.HashedMachine) && string.Equals(HashedGuid, obj.HashedGuid);

    public bool Equals(object obj, IEqualityComparer comp) => obj is MachineIdentity other && Equals(other);

    public sealed override bool Equals(object obj) => obj is MachineIdentity other && Equals(other);
}
