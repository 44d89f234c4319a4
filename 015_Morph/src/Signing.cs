// The licence rules a signed licence key carries, as LicenseResolver, LicenseMapper and the stored
// licence (ImapSync.cs, LicenseStorage) read them: desktop rules (a dated Professional licence, a
// Plus licence up to a version), command-line worker licences, server entries with an expiry and a
// memory limit, and the server packs. A RestrictionSet is only ever made from a verified key
// (SignatureProjections.ReadSignedLicense); the key that verifies one is not in the tree, so every
// key is refused there and none of these rules is built from a key.
using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class Signing
{
    /// <summary>
    /// A rule hash that is empty matches any value; otherwise the hashes must be equal (ordinal).
    /// </summary>
    private static bool HashMatches(string ruleHash, string hash) => string.IsNullOrEmpty(ruleHash) || string.Equals(ruleHash, hash);

    /// <summary>The account and domain hashes a desktop rule is issued for.</summary>
    [Serializable]
    internal sealed class AccountHashes
    {
        internal readonly string izu;
        internal readonly string izv;

        internal AccountHashes(string accountHash, string domainHash)
        {
            izu = accountHash;
            izv = domainHash;
        }
    }

    /// <summary>The machine and worker GUID hashes a command-line licence is issued for.</summary>
    [Serializable]
    internal sealed class MachineHashes
    {
        internal readonly string iyx;
        internal readonly string iyy;

        internal MachineHashes(string machineHash, string guidHash)
        {
            iyx = machineHash;
            iyy = guidHash;
        }
    }

    /// <summary>
    /// The server a server entry or pack is issued for: its domain or machine hash, and its GUID hash.
    /// </summary>
    [Serializable]
    internal sealed class ServerHashes
    {
        internal readonly string jal;
        internal readonly string jam;

        internal ServerHashes(string domainOrMachineHash, string guidHash)
        {
            jal = domainOrMachineHash;
            jam = guidHash;
        }

        internal bool Matches(CommandLineIdentity identity) =>
            (HashMatches(jal, identity.HashedDomain) || string.Equals(jal, identity.HashedMachine)) && HashMatches(jam, identity.HashedGuid);
    }

    /// <summary>
    /// Why a rule does not hold for the environment; None (null) from a Validate means it holds.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    internal sealed class ValidationOutcome
    {
        private readonly ValidationError error;

        private ValidationOutcome(ValidationError error)
        {
            this.error = error;
        }

        /// <summary>No rule of the key is issued for this account, machine or server.</summary>
        internal static readonly ValidationOutcome NotFound = new ValidationOutcome(ValidationError.AccountMissing);

        internal static readonly ValidationOutcome Expired = new ValidationOutcome(ValidationError.Expired);

        internal static ValidationOutcome NewInvalidVersion(Version maxVersion) => new ValidationOutcome(ValidationError.NewInvalidVersion(maxVersion));

        internal static ValidationOutcome NewPhysicalMemoryUnknown(Exception error) => new ValidationOutcome(ValidationError.NewPhysicalMemoryUnknown(error));

        internal static ValidationOutcome NewMemoryLimitExceeded(MemoryLimitExceededData data) => new ValidationOutcome(ValidationError.NewMemoryLimitExceeded(data));

        internal static ValidationOutcome NewExpiredAndMemoryLimitExceeded(MemoryLimitExceededData data) => new ValidationOutcome(ValidationError.NewExpiredAndMemoryLimitExceeded(data));

        internal static ValidationError ToValidationError(ValidationOutcome outcome) => outcome.error;
    }

    /// <summary>One rule of a licence key; Signature is the key text the rule was signed with.</summary>
    [Serializable]
    internal abstract class LicenseRestriction
    {
        internal readonly string Signature;

        internal LicenseRestriction(string signature)
        {
            Signature = signature;
        }
    }

    /// <summary>A desktop licence rule, matched against the account and the application version.</summary>
    [Serializable]
    internal abstract class DesktopRule : LicenseRestriction
    {
        internal DesktopRule(string signature) : base(signature)
        {
        }

        internal abstract bool IsAccountMatches(Tuple<AccountId, Version> accountAndVersion);

        internal abstract FSharpOption<ValidationOutcome> Validate(Tuple<AccountId, Version> accountAndVersion);
    }

    /// <summary>A Professional licence for an account, valid up to and including its expiry date.</summary>
    [Serializable]
    internal sealed class DatedItem : DesktopRule
    {
        internal readonly AccountHashes ize;
        internal readonly DateTime izd;

        internal DatedItem(string signature, AccountHashes account, DateTime expiry) : base(signature)
        {
            ize = account;
            izd = expiry;
        }

        internal DateTime ProfessionalDetails => izd;

        internal override bool IsAccountMatches(Tuple<AccountId, Version> accountAndVersion) =>
            HashMatches(ize.izu, accountAndVersion.Item1.HashedAccount) && HashMatches(ize.izv, accountAndVersion.Item1.HashedDomain);

        internal override FSharpOption<ValidationOutcome> Validate(Tuple<AccountId, Version> accountAndVersion) =>
            DateTime.Compare(izd, DateTime.Now.Date) < 0 ? FSharpOption<ValidationOutcome>.Some(ValidationOutcome.Expired) : null;
    }

    /// <summary>A Plus licence for a domain: no expiry, valid for application versions up to its version.</summary>
    [Serializable]
    internal sealed class ExpiredItem : DesktopRule
    {
        internal readonly AccountHashes jar;
        private readonly Version maxVersion;

        internal ExpiredItem(string signature, AccountHashes account, Version maxVersion) : base(signature)
        {
            jar = account;
            this.maxVersion = maxVersion;
        }

        /// <summary>The highest application version the licence covers.</summary>
        internal Version pmu() => maxVersion;

        internal Version PlusDetails() => maxVersion;

        /// <summary>Whether the version is covered.</summary>
        internal bool jas(Version version) => version <= maxVersion;

        internal override bool IsAccountMatches(Tuple<AccountId, Version> accountAndVersion) => HashMatches(jar.izv, accountAndVersion.Item1.HashedDomain);

        internal override FSharpOption<ValidationOutcome> Validate(Tuple<AccountId, Version> accountAndVersion) =>
            jas(accountAndVersion.Item2) ? null : FSharpOption<ValidationOutcome>.Some(ValidationOutcome.NewInvalidVersion(maxVersion));
    }

    /// <summary>A command-line worker licence for one machine, up to a version or up to a date.</summary>
    [Serializable]
    internal sealed class CommandLineLicense : LicenseRestriction
    {
        internal readonly MachineHashes jav;
        internal readonly CommandLineWorkerRestriction jau;

        internal CommandLineLicense(string signature, MachineHashes machine, CommandLineWorkerRestriction restriction) : base(signature)
        {
            jav = machine;
            jau = restriction;
        }

        internal CommandLineWorkerRestriction CommandLineDetails => jau;

        /// <summary>Whether the licence is issued for the machine.</summary>
        internal bool jaw(Tuple<MachineIdentity, Version> machineAndVersion) =>
            HashMatches(jav.iyx, machineAndVersion.Item1.HashedMachine) && HashMatches(jav.iyy, machineAndVersion.Item1.HashedGuid);

        /// <summary>Whether the licence holds for the version today: None when it does.</summary>
        internal FSharpOption<ValidationOutcome> pmy(Tuple<MachineIdentity, Version> machineAndVersion)
        {
            if (jau is CommandLineWorkerRestriction.MaxVersion maxVersion)
            {
                return machineAndVersion.Item2 <= maxVersion.Item ? null : FSharpOption<ValidationOutcome>.Some(ValidationOutcome.NewInvalidVersion(maxVersion.Item));
            }
            var expiry = (CommandLineWorkerRestriction.ExpirtationDate)jau;
            return DateTime.Compare(expiry.Item, DateTime.Now.Date) < 0 ? FSharpOption<ValidationOutcome>.Some(ValidationOutcome.Expired) : null;
        }

        internal FSharpOption<ValidationOutcome> ValidateMachine(Tuple<MachineIdentity, Version> machineAndVersion) => pmy(machineAndVersion);
    }

    /// <summary>A server licence entry: the server it is issued for, its expiry date and memory limit (GB).</summary>
    [Serializable]
    internal abstract class RestrictionEntry : LicenseRestriction
    {
        internal readonly ServerHashes izk;
        internal readonly DateTime izj;
        internal readonly int MemoryLimit;

        internal RestrictionEntry(string signature, ServerHashes server, DateTime expiry, int memoryLimit) : base(signature)
        {
            izk = server;
            izj = expiry;
            MemoryLimit = memoryLimit;
        }

        internal DateTime ServerDetails => izj;

        /// <summary>Whether the entry is issued for the server.</summary>
        internal bool izl(Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> serverAndMemory) => izk.Matches(serverAndMemory.Item1);

        internal bool jcb(Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> serverAndMemory) => izl(serverAndMemory);
    }

    /// <summary>
    /// A server entry checked against the date and the server's physical memory: None when it is
    /// not expired and the memory is known and within the limit.
    /// </summary>
    [Serializable]
    internal abstract class ExpiringEntry : RestrictionEntry
    {
        internal ExpiringEntry(string signature, ServerHashes server, DateTime expiry, int memoryLimit) : base(signature, server, expiry, memoryLimit)
        {
        }

        internal FSharpOption<ValidationOutcome> Validate(Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> serverAndMemory)
        {
            bool expired = DateTime.Compare(izj, DateTime.Now.Date) < 0;
            FSharpResult<decimal, Exception> memory = serverAndMemory.Item2;
            if (memory.IsError)
            {
                return FSharpOption<ValidationOutcome>.Some(expired ? ValidationOutcome.Expired : ValidationOutcome.NewPhysicalMemoryUnknown(memory.ErrorValue));
            }
            bool exceeded = memory.ResultValue > MemoryLimit;
            if (exceeded)
            {
                var data = new MemoryLimitExceededData(memory.ResultValue, MemoryLimit);
                return FSharpOption<ValidationOutcome>.Some(expired ? ValidationOutcome.NewExpiredAndMemoryLimitExceeded(data) : ValidationOutcome.NewMemoryLimitExceeded(data));
            }
            return expired ? FSharpOption<ValidationOutcome>.Some(ValidationOutcome.Expired) : null;
        }
    }

    /// <summary>A server licence of the Enterprise edition.</summary>
    [Serializable]
    internal sealed class DatedRecord : ExpiringEntry
    {
        internal DatedRecord(string signature, ServerHashes server, DateTime expiry, int memoryLimit) : base(signature, server, expiry, memoryLimit)
        {
        }
    }

    /// <summary>A server licence of the edition for teams.</summary>
    [Serializable]
    internal sealed class DatedRecordAlt : ExpiringEntry
    {
        internal DatedRecordAlt(string signature, ServerHashes server, DateTime expiry, int memoryLimit) : base(signature, server, expiry, memoryLimit)
        {
        }
    }

    /// <summary>A server licence of the Basic edition.</summary>
    [Serializable]
    internal sealed class BasicServerLicense : ExpiringEntry
    {
        internal BasicServerLicense(string signature, ServerHashes server, DateTime expiry, int memoryLimit) : base(signature, server, expiry, memoryLimit)
        {
        }
    }

    /// <summary>A licence pack for one server, given while the server's memory is within the limit.</summary>
    [Serializable]
    internal sealed class LicensePackItem
    {
        internal readonly ServerHashes Server;
        internal readonly int MemoryLimit;
        internal readonly LicensePack Pack;

        internal LicensePackItem(ServerHashes server, int memoryLimit, LicensePack pack)
        {
            Server = server;
            MemoryLimit = memoryLimit;
            Pack = pack;
        }

        internal bool Matches(Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> serverAndMemory) =>
            Server.Matches(serverAndMemory.Item1) && serverAndMemory.Item2.IsOk && serverAndMemory.Item2.ResultValue <= MemoryLimit;
    }

    /// <summary>An advanced spaces pack for one server, on the same terms as a licence pack.</summary>
    [Serializable]
    internal sealed class AdvancedSpacesPackItem
    {
        internal readonly ServerHashes Server;
        internal readonly int MemoryLimit;
        internal readonly AdvancedSpacesPack SpacesPack;

        internal AdvancedSpacesPackItem(ServerHashes server, int memoryLimit, AdvancedSpacesPack spacesPack)
        {
            Server = server;
            MemoryLimit = memoryLimit;
            SpacesPack = spacesPack;
        }

        internal bool Matches(Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> serverAndMemory) =>
            Server.Matches(serverAndMemory.Item1) && serverAndMemory.Item2.IsOk && serverAndMemory.Item2.ResultValue <= MemoryLimit;
    }

    /// <summary>Every rule of one signed licence key, by kind.</summary>
    [Serializable]
    internal sealed class RestrictionSet
    {
        internal readonly DesktopRule[] jac;
        internal readonly CommandLineLicense[] jad;
        internal readonly RestrictionEntry[] jae;
        internal readonly LicensePackItem[] PackItems;
        internal readonly AdvancedSpacesPackItem[] SpacesPackItems;

        internal RestrictionSet(DesktopRule[] desktopRules, CommandLineLicense[] commandLineLicenses, RestrictionEntry[] serverEntries, LicensePackItem[] packItems, AdvancedSpacesPackItem[] spacesPackItems)
        {
            jac = desktopRules;
            jad = commandLineLicenses;
            jae = serverEntries;
            PackItems = packItems;
            SpacesPackItems = spacesPackItems;
        }
    }
}
