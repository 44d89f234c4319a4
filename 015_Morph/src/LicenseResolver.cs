/*
 * Picks one license restriction for a request out of a restriction set. ResolveLicenseRestriction
 * checks which case the context is and sends its key pair to one of three finders, each working
 * over one array of the set. Each finder filters its array with a predicate closure that holds the
 * key and the expectMissing flag. It then returns null (the F# None representation) when nothing
 * matches, Some of the lone match when one does, and otherwise folds the matches left to right
 * with a two-argument reducer. The reducers call the pairwise choosers here, which compare dates,
 * versions or memory limits and keep the first argument on ties.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;
using DesktopRule = Signing.DesktopRule;
using DatedItem = Signing.DatedItem;
using ExpiredItem = Signing.ExpiredItem;
using CommandLineLicense = Signing.CommandLineLicense;
using ExpiringEntry = Signing.ExpiringEntry;
using RestrictionEntry = Signing.RestrictionEntry;
using RestrictionSet = Signing.RestrictionSet;
using LicenseRestriction = Signing.LicenseRestriction;

internal static partial class LicenseResolver
{
    /// <summary>
    /// Pairwise chooser used by EarliestExpiryReducer. For two DatedItem values, the one with the
    /// later or equal izd wins, and first wins a tie. For two ExpiredItem values, the one with the
    /// greater or equal pmu wins. A mixed DatedItem/ExpiredItem pair always yields the DatedItem
    /// side, whichever argument it is. It throws when first is of neither kind, or when first is a
    /// DatedItem and second is of neither kind.
    /// </summary>
    internal static DesktopRule ChooseEarlierRestriction(DesktopRule first, DesktopRule second)
    {
        if (first is DatedItem)
        {
            if (!(second is DatedItem))
            {
                if (!(second is ExpiredItem))
                {
                    throw new Exception(StringLookup.LookupString(-1667711005));
                }

                return first;
            }

            var secondDated = (DatedItem)second;
            var firstDated = (DatedItem)first;
            // Using >= 0 keeps first on equal dates, so a fold over entries with equal izd keeps
            // the earliest array element.
            return (DateTime.Compare(firstDated.izd, secondDated.izd) >= 0) ? firstDated : secondDated;
        }

        if (!(first is ExpiredItem))
        {
            throw new Exception(StringLookup.LookupString(-1667711005));
        }

        // Any second that is not an ExpiredItem wins here without a further type check; this is
        // how a DatedItem second beats an ExpiredItem first.
        var secondExpired = second as ExpiredItem;
        if (secondExpired == null)
        {
            return second;
        }

        var firstExpired = (ExpiredItem)first;
        return (HashCompare.GenericGreaterOrEqualIntrinsic<Version>(firstExpired.pmu(), secondExpired.pmu())) ? firstExpired : secondExpired;
    }

    /// <summary>
    /// Finds the desktop rule for an account and version by filtering with AccountMatchPredicate.
    /// Several matches are folded with ChooseEarlierRestriction, so three matches A, B and C
    /// resolve as choose(choose(A, B), C).
    /// </summary>
    internal static FSharpOption<DesktopRule> FindMatchingLicense(bool expectMissing, AccountId account, Version version, DesktopRule[] rules)
    {
        var key = new Tuple<AccountId, Version>(account, version);
        DesktopRule[] matches = ArrayModule.Filter<DesktopRule>(new AccountMatchPredicate(expectMissing, key), rules);

        if (matches != null && matches.Length == 0)
        {
            return null;
        }

        if (matches != null && matches.Length == 1)
        {
            return FSharpOption<DesktopRule>.Some(matches[0]);
        }

        return FSharpOption<DesktopRule>.Some(ArrayModule.Reduce<DesktopRule>(EarliestExpiryReducer.Instance, matches));
    }

    /// <summary>
    /// Pairwise chooser used by RestrictionReducer, deciding on each license's jau restriction. An
    /// ExpirtationDate side beats a MaxVersion side in either order. Two MaxVersion sides keep the
    /// greater or equal version, and two ExpirtationDate sides keep the later or equal date, with
    /// the first license winning ties.
    /// </summary>
    internal static CommandLineLicense MergeWorkerRestrictions(CommandLineLicense first, CommandLineLicense second)
    {
        CommandLineLicense res;
        
        Morph.Engine.Licensing.Types.CommandLineWorkerRestriction firstRestriction = first.jau;
        Morph.Engine.Licensing.Types.CommandLineWorkerRestriction secondRestriction = second.jau;
        
        if (firstRestriction is Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.MaxVersion) {
            var firstMax = (Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.MaxVersion)firstRestriction;
            if (secondRestriction is Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.ExpirtationDate) {
                res = second;
            } else {
                var secondMax = (Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.MaxVersion)secondRestriction;
                var secondVersion = secondMax.Item;
                var firstVersion = firstMax.Item;
                res = (HashCompare.GenericGreaterOrEqualIntrinsic<System.Version>(firstVersion, secondVersion)) ? first : second;
            }
        } else {
            // Any restriction that is not MaxVersion is cast as ExpirtationDate, so the code
            // assumes these are the only two cases; any other case would throw
            // InvalidCastException here.
            var firstDate = (Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.ExpirtationDate)firstRestriction;
            if (secondRestriction is Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.MaxVersion) {
                res = first;
            } else {
                var secondDate = (Morph.Engine.Licensing.Types.CommandLineWorkerRestriction.ExpirtationDate)secondRestriction;
                var secondExpiry = secondDate.Item;
                var firstExpiry = firstDate.Item;
                res = (DateTime.Compare(firstExpiry, secondExpiry) >= 0) ? first : second;
            }
        }

        return res;
    }

    /// <summary>
    /// Same filter, count and fold shape as FindMatchingLicense, keyed by machine and version and
    /// folding with MergeWorkerRestrictions.
    /// </summary>
    internal static FSharpOption<CommandLineLicense> FindMatchingWorkerLicense(bool expectMissing, MachineIdentity machine, Version version, CommandLineLicense[] licenses)
    {
        var key = new Tuple<MachineIdentity, Version>(machine, version);
        CommandLineLicense[] matches = ArrayModule.Filter<CommandLineLicense>(new WorkerMatchPredicate(expectMissing, key), licenses);

        if (matches != null && matches.Length == 0)
        {
            return null;
        }

        if (matches != null && matches.Length == 1)
        {
            return FSharpOption<CommandLineLicense>.Some(matches[0]);
        }

        return FSharpOption<CommandLineLicense>.Some(ArrayModule.Reduce<CommandLineLicense>(RestrictionReducer.Instance, matches));
    }
    
    /// <summary>
    /// Classifies an entry by two tests and returns a four-way choice whose Tag ChooseRestriction
    /// reads. Tag 0 means expired with jcb false; Tag 1 means not expired with jcb true; Tag 2
    /// means expired with jcb true; Tag 3 means not expired with jcb false.
    /// </summary>
    internal static FSharpChoice<Unit, Unit, Unit, Unit> EvaluateExpiryStatus(Tuple<CommandLineIdentity, FSharpResult<decimal, global::System.Exception>> context, RestrictionEntry entry)
    {
        var expiry = entry.izj;

        // Expired means izj falls strictly before today's local date at midnight, so an izj
        // anywhere within today counts as not yet expired.
        var expired = expiry < DateTime.Now.Date;
        var applies = entry.jcb(context);
        if (!expired) {
            if (!applies) {
                return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice4Of4(null);
            } else {
                return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice2Of4(null);
            }
        } else {
            if (applies) {
                return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice3Of4(null);
            } else {
                return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice1Of4(null);
            }
        }

    }
    
    /// <summary>
    /// Pairwise chooser for restriction entries, driven by the EvaluateExpiryStatus tags of both
    /// sides. If first is Tag 0 or 2, a Tag 1 second wins, and a Tag 0 or 2 second is compared by
    /// later-or-equal izj. If first is Tag 1, a Tag 1 second is compared by MemoryLimit, and a Tag
    /// 0 or 2 second loses. A Tag 3 on either side reaches systemfail.
    /// </summary>
    internal static T ChooseRestriction<T>(Tuple<CommandLineIdentity, FSharpResult<decimal, global::System.Exception>> context, T first, T second, Unit unit) where T : RestrictionEntry
    {
        int firstStatus = EvaluateExpiryStatus(context, first).Tag;
        int secondStatus = EvaluateExpiryStatus(context, second).Tag;

        switch (firstStatus) {
            case 0:
            case 2:
                if (secondStatus == 1) {
                    return second;
                }
                if (secondStatus != 3) {
                    return (DateTime.Compare(first.izj, second.izj) >= 0) ? first : second;
                }
                break;
            case 1:
                if (secondStatus == 1) {
                    // For example, limits 512 and 256 keep first, limits 256 and 512 keep second,
                    // and equal limits keep first.
                    return (first.MemoryLimit >= second.MemoryLimit) ? first : second;
                }
                if (secondStatus != 3) {
                    return first;
                }
                break;
        }

        // Reached only when either status is Tag 3; systemfail is generic in T, so the method can
        // end with its call.
        return Morph.FSContracts.Helper.systemfail<T>(StringLookup.LookupString(-1667711206));
    }

    /// <summary>
    /// Finder for amount rules, filtering with ResultMatchPredicate keyed by the identity and the
    /// amount result. Several matches are folded pairwise through MergeRestrictionClosure into
    /// ChooseRestriction.
    /// </summary>
    internal static FSharpOption<RestrictionEntry> FindMatchingRestriction(bool expectMissing, CommandLineIdentity identity, FSharpResult<decimal, global::System.Exception> amount, RestrictionEntry[] entries)
    {
        var key = Tuple.Create(identity, amount);
        var matches = ArrayModule.Filter<RestrictionEntry>(new ResultMatchPredicate(expectMissing, key), entries);

        if (matches != null && matches.Length == 0)
        {
            return null;
        }

        if (matches != null && matches.Length == 1)
        {
            return FSharpOption<RestrictionEntry>.Some(matches[0]);
        }

        return FSharpOption<RestrictionEntry>.Some(ArrayModule.Reduce<RestrictionEntry>(new MergeRestrictionClosure(expectMissing, identity, amount), matches));
    }

    /// <summary>
    /// CommandLineTarget searches jad with the pair in ebj, and AmountRule searches jae with the
    /// pair in ebf. Any other case is cast to ActivationContext and searches jac with the pair in
    /// ebl. A found value is rewrapped as a LicenseRestriction option, and a miss gives null.
    /// </summary>
    internal static FSharpOption<LicenseRestriction> ResolveLicenseRestriction(bool expectMissing, LicenseContext2 context, RestrictionSet restrictions)
    {
        FSharpOption<LicenseRestriction> res;

        var current = context;
        if (current is LicenseContext2.CommandLineTarget) {
            var target = (LicenseContext2.CommandLineTarget)current;
            var found = FindMatchingWorkerLicense(expectMissing, target.ebj.Item1, target.ebj.Item2, restrictions.jad);
            if (found != null) {
                var value = found.Value;
                res = FSharpOption<LicenseRestriction>.Some(value);
            }
            else {
                res = null;
            }
        }
        else if (current is LicenseContext2.AmountRule) {
            var rule = (LicenseContext2.AmountRule)current;
            var key = rule.ebf;
            var found = FindMatchingRestriction(expectMissing, key.Item1, key.Item2, restrictions.jae);
            if (found != null) {
                var value = found.Value;
                res = FSharpOption<LicenseRestriction>.Some(value);
            }
            else {
                res = null;
            }
        } else {
            // A context case other than the three named here would throw InvalidCastException on
            // this cast.
            var activation = (LicenseContext2.ActivationContext)current;
            var found = FindMatchingLicense(expectMissing, activation.ebl.Item1, activation.ebl.Item2, restrictions.jac);
            if (found != null) {
                var value = found.Value;
                res = FSharpOption<LicenseRestriction>.Some(value);
            }
            else {
                res = null;
            }
        }

        return res;
    }

    /// <summary>
    /// Filter closure that keeps a rule only when IsAccountMatches holds for the key and Validate's
    /// null-ness equals ExpectMissing.
    /// </summary>
    [Serializable]
    internal sealed class AccountMatchPredicate : FSharpFunc<DesktopRule, bool>
    {

        public bool ExpectMissing;

        public Tuple<AccountId, Version> AccountAndVersion;

        internal AccountMatchPredicate(bool expectMissing, Tuple<AccountId, Version> accountAndVersion)
        {
            this.ExpectMissing = expectMissing;
            this.AccountAndVersion = accountAndVersion;
        }

        public override bool Invoke(DesktopRule rule)
        {
            bool res;
            if (rule.IsAccountMatches(AccountAndVersion))
            {
                // With ExpectMissing true, a matching rule is kept when Validate returns null;
                // with false, it is kept when Validate returns anything else. Validate runs only
                // for rules that already matched the account.
                res = ((rule.Validate(AccountAndVersion) == null) == ExpectMissing);
            }
            else
            {
                res = false;
            }

            return res;
        }
    }

    /// <summary>
    /// Stateless reducer wrapping ChooseEarlierRestriction for ArrayModule.Reduce; the shared
    /// Instance serves every fold.
    /// </summary>
    [Serializable]
    internal sealed class EarliestExpiryReducer : OptimizedClosures.FSharpFunc<DesktopRule, DesktopRule, DesktopRule>
    {

        internal EarliestExpiryReducer()
        {
        }
        internal static readonly EarliestExpiryReducer Instance = new EarliestExpiryReducer();
        public override DesktopRule Invoke(DesktopRule first, DesktopRule second)
        {
            return (ChooseEarlierRestriction(first, second));
        }
    }

    /// <summary>
    /// Stateless reducer wrapping MergeWorkerRestrictions for ArrayModule.Reduce, shared through
    /// Instance.
    /// </summary>
    [Serializable]
    internal sealed class RestrictionReducer : OptimizedClosures.FSharpFunc<CommandLineLicense, CommandLineLicense, CommandLineLicense>
    {

        internal RestrictionReducer()
        {
        }

        internal static readonly RestrictionReducer Instance = new RestrictionReducer();
        public override CommandLineLicense Invoke(CommandLineLicense first, CommandLineLicense second)
        {
            return (MergeWorkerRestrictions(first, second));
        }
    }

    /// <summary>
    /// Reducer closure that captures the identity and amount result so ChooseRestriction can
    /// evaluate jcb for each pair; it builds a new tuple on every Invoke.
    /// </summary>
    [Serializable]
    internal sealed class MergeRestrictionClosure : OptimizedClosures.FSharpFunc<RestrictionEntry, RestrictionEntry, RestrictionEntry>
    {

        public bool ExpectMissing;

        public CommandLineIdentity Account;

        public FSharpResult<decimal, global::System.Exception> Amount;

        internal MergeRestrictionClosure(bool expectMissing, CommandLineIdentity account, FSharpResult<decimal, global::System.Exception> amount)
        {
            ExpectMissing = expectMissing;
            Account = account;
            Amount = amount;
        }

        public override RestrictionEntry Invoke(RestrictionEntry first, RestrictionEntry second)
        {
            return (ChooseRestriction(Tuple.Create(Account, Amount), first, second, null));
        }
    }

    /// <summary>
    /// Filter closure for restriction entries: izl on the key decides whether an entry applies, and
    /// an applicable entry is kept when its Validate null-ness equals ExpectMissing.
    /// </summary>
    [Serializable]
    internal sealed class ResultMatchPredicate : FSharpFunc<RestrictionEntry, bool>
    {

        public bool ExpectMissing;

        public Tuple<CommandLineIdentity, FSharpResult<decimal, global::System.Exception>> AccountAndAmount;

        internal ResultMatchPredicate(bool expectMissing, Tuple<CommandLineIdentity, FSharpResult<decimal, global::System.Exception>> accountAndAmount)
        {
            this.ExpectMissing = expectMissing;
            this.AccountAndAmount = accountAndAmount;
        }

        public override bool Invoke(RestrictionEntry entry)
        {
            bool res;

            var applies = entry.izl(AccountAndAmount);
            if (applies)
            {
                // Every entry for which izl holds must be an ExpiringEntry, otherwise this cast
                // throws InvalidCastException.
                res = (((ExpiringEntry)entry).Validate(AccountAndAmount) == null) == ExpectMissing;
            }
            else
            {
                res = false;
            }

            return res;
        }
    }

    /// <summary>
    /// Filter closure for worker licenses: jaw on the machine and version decides the match, then
    /// pmy's null-ness is compared with ExpectMissing as in the other predicates.
    /// </summary>
    [Serializable]
    internal sealed class WorkerMatchPredicate : FSharpFunc<CommandLineLicense, bool>
    {

        public bool ExpectMissing;

        public Tuple<MachineIdentity, Version> AccountAndVersion;

        internal WorkerMatchPredicate(bool expectMissing, Tuple<MachineIdentity, Version> accountAndVersion)
        {
            this.ExpectMissing = expectMissing;
            this.AccountAndVersion = accountAndVersion;
        }

        public override bool Invoke(CommandLineLicense license)
        {
            bool res;
            if (license.jaw(AccountAndVersion))
            {
                var outcome = license.pmy(AccountAndVersion);
                res = (outcome == null) == ExpectMissing;
            }
            else
            {
                res = false;
            }

            return res;
        }
    }
}
