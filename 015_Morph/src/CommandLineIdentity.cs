// The record that stood in FetchResult.cs beside the IMAP fetcher, moved here unchanged (the licence checker
// reads it; the fetcher there needs the e-mail interfaces of ImapSync.cs and stays out of the build).
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

/// <summary>
/// Hashed identity of a server environment
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
internal sealed class CommandLineIdentity : IEquatable<CommandLineIdentity>, IStructuralEquatable, IComparable<CommandLineIdentity>, IComparable, IStructuralComparable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedDomain;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedMachine;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string HashedGuid;

    /// <summary>
    /// Takes values that are already hashed. Use FromNames to hash raw names.
    /// </summary>
    internal CommandLineIdentity(string hashedDomain, string hashedMachine, string hashedGuid)
    {
        HashedDomain = hashedDomain;
        HashedMachine = hashedMachine;
        HashedGuid = hashedGuid;
    }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    internal string DomainHash => HashedDomain;

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    internal string MachineHash => HashedMachine;

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    internal string GuidHash => HashedGuid;

    public override string ToString() { return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CommandLineIdentity, string>>(new PrintfFormat<FSharpFunc<CommandLineIdentity, string>, Unit, string, string, CommandLineIdentity>(StringLookup.LookupString(-1667707898))).Invoke(this); }

    /// <summary>
    /// Orders by domain, then machine, then guid, using ordinal comparison. The first non-zero
    /// difference is returned, so the sign matters and not the size. A null argument sorts before
    /// this instance. Ordinal comparison agrees with the ordinal string.Equals in EqualsKey, so the
    /// result is 0 exactly when the two identities are equal.
    /// </summary>
    public int CompareTo(CommandLineIdentity obj) { if (this != null) { if (obj != null) {
                int num = string.CompareOrdinal(HashedDomain, obj.HashedDomain);
                if (num < 0) { return num; }
                 else if (num > 0) { return num; }

                int num2 = string.CompareOrdinal(HashedMachine, obj.HashedMachine);
                if (num2 < 0) { return num2; }
                 else if (num2 > 0) { return num2; }
                return string.CompareOrdinal(HashedGuid, obj.HashedGuid); }
             else return 1; }
         else { if (obj != null) return -1; else return 0; } }

    /// <summary>
    /// A null argument returns 1. An argument of another type throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) { return CompareTo((CommandLineIdentity)obj); }

    /// <summary>
    /// Uses the same ordering as the typed CompareTo. The comparer argument is ignored.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) { CommandLineIdentity other = (CommandLineIdentity)obj;

        if (this != null) { if ((object)other != null) { int num = string.CompareOrdinal(HashedDomain, other.HashedDomain);
                 if (num < 0) { return num; }
                 else if (num > 0) { return num; }

                 int num2 = string.CompareOrdinal(HashedMachine, other.HashedMachine);
                 if (num2 < 0) { return num2; }
                 else if (num2 > 0) { return num2; }

                 return string.CompareOrdinal(HashedGuid, other.HashedGuid); }
             else return 1; }
         else { if ((object)other != null) return -1; else return 0; } }

    public sealed override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }

    /// <summary>
    /// Folds the three fields in the order guid, machine, domain, and a null field contributes 0.
    /// For example, with all fields null the first step gives -1640531527 + (0 + (0 &lt;&lt; 6) +
    /// (0 &gt;&gt; 2)) = -1640531527. The comparer argument is ignored.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) { if (this != null) { int num = 0;
            int a61 = -1640531527;

            // This depends on string.GetHashCode, which .NET does not guarantee to be the same
            // across processes or platforms. Do not persist the result.
            string text = HashedGuid;
             int num2;
             if (text == null) num2 = 0;
             else num2 = text.GetHashCode();
            num = a61 + (num2 + ((num << 6) + (num >> 2)));

             int a62 = -1640531527;
             text = HashedMachine;
             int num3;
             if (text == null) num3 = 0;
             else num3 = text.GetHashCode();
            num = a62 + (num3 + ((num << 6) + (num >> 2)));

             int a63 = -1640531527;
             text = HashedDomain;
             int num4;
             if (text == null) num4 = 0;
             else num4 = text.GetHashCode();
            num = a63 + (num4 + ((num << 6) + (num >> 2)));
            return num; }
         else return 0; }

    /// <summary>
    /// All three hashed fields must be equal under ordinal string equality. The comparer argument
    /// is ignored.
    /// </summary>
    internal bool EqualsKey(CommandLineIdentity obj, IEqualityComparer comp)
    {
        if (this != null) {
            if (obj != null) {
                if (string.Equals(HashedDomain, obj.HashedDomain)) {
                    if (string.Equals(HashedMachine, obj.HashedMachine)) { return string.Equals(HashedGuid, obj.HashedGuid); } else return false; } else return false; } else return false; } else return !(obj != null); }

    /// <summary>
    /// A null argument or one of another type gives false.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    { CommandLineIdentity thisIdentity = this; var other = obj as CommandLineIdentity;
      if (other != null) { return thisIdentity.EqualsKey(other, comp); } else return false; }

    /// <summary>
    /// Each name is lower-cased with the invariant culture before hashing, so names that differ
    /// only in case give the same identity. A null name throws at ToLowerInvariant.
    /// </summary>
    internal static CommandLineIdentity FromNames(string domain, string machine, string guid)
    {
        var MurMurHash3 = new Morph.DataServices.MurMurHash3();
        return new CommandLineIdentity(
            MurMurHash3.ComputeHash(domain.ToLowerInvariant()),
            MurMurHash3.ComputeHash(machine.ToLowerInvariant()),
            MurMurHash3.ComputeHash(guid.ToLowerInvariant()));
    }

    internal static CommandLineIdentity FromEnvironment(Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo info)
    {
        return FromNames(info.DomainName, info.MachineName, info.ServerGUID);
    }

    // The name the licence mapper and the engine's identity key call it by.
    internal static CommandLineIdentity FromServerEnvironment(Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo info) => FromEnvironment(info);

    public bool Equals(CommandLineIdentity obj) { CommandLineIdentity commandLineIdentity = this;
        return commandLineIdentity.EqualsKey(obj, LanguagePrimitives.GenericEqualityComparer); }

    public sealed override bool Equals(object obj) { var other = obj as CommandLineIdentity;
        if (other != null) { return Equals(other); }
        return false; }
}
