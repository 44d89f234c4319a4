/*
 * Decides whether a licence rule accepts the current environment and reports why it does not. The
 * environment is either a desktop account with a version or a server account. Each rule is built
 * from a split string array: parts[1] and parts[2] hold two account hashes, and parts[3] holds a
 * version for plus rules or an expiration date for the other rules. Plus rules also read an
 * optional hex feature mask from parts[4]. Validate returns null, the F# None, when the rule
 * accepts, or Some of a RuleValidationError; IsValid reduces that to a bool. An empty hash field
 * acts as a wildcard during account matching, and ToValidationError maps each rule error onto the
 * wider ValidationError type.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.Licensing
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Rules
    {
        /// <summary>
        /// A three-case union: AccountMissing (tag 0), Expired (tag 1) and InvalidVersion (tag 2,
        /// carrying a Version). Equality, hashing and ordering all work from the tag first, and
        /// only InvalidVersion has a payload to compare after that.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal abstract class RuleValidationError : IEquatable<RuleValidationError>, IStructuralEquatable, 
            IComparable<RuleValidationError>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Shared instance for the case with no data; every rule that reports a missing account
            /// returns this same object. Two values of this case still count as equal by tag, not
            /// by reference.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RuleValidationError AccountMissingInstance = new _AccountMissing();

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly RuleValidationError ExpiredInstance = new _Expired();

            [DebuggerNonUserCode]
            internal RuleValidationError()
            {
            }

            /// <summary>
            /// Returns the shared singleton, so reporting this failure allocates nothing. Callers
            /// should test it with IsAccountMissing or Tag rather than by reference.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal static RuleValidationError AccountMissing
            {
                get
                {
                    return AccountMissingInstance;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsAccountMissing
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is _AccountMissing;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal static RuleValidationError Expired
            {
                get
                {
                    return ExpiredInstance;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsExpired
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is _Expired;
                }
            }

            /// <summary>
            /// Unlike the two data-less cases, each call allocates a new instance.
            /// PlusRule.Validate passes the rule's own maximum version here, not the environment's
            /// version.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            internal static RuleValidationError CreateInvalidVersion(Version version)
            {
                return new InvalidVersion(version);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsInvalidVersion
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is InvalidVersion;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    // Computed by type tests in a fixed order. Any instance that is neither
                    // InvalidVersion nor _Expired reports 0, the AccountMissing tag.
                    return this is InvalidVersion ? 2 : this is _Expired ? 1 : 0;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                // Backs the DebuggerDisplay attribute: it formats this value through a printf
                // format string taken from LicenseStrings.
                return ExtraTopLevelOperators.PrintFormatToString(
                    (PrintfFormat<FSharpFunc<RuleValidationError, string>, Unit, string, string>)
                    new PrintfFormat<FSharpFunc<RuleValidationError, string>, Unit, string, string, string>(LicenseStrings.bua(744098719)))
                    .Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(
                    (PrintfFormat<FSharpFunc<RuleValidationError, string>, Unit, string, string>)
                    new PrintfFormat<FSharpFunc<RuleValidationError, string>, Unit, string, string, RuleValidationError>(LicenseStrings.bua(744098730)))
                    .Invoke(this);
            }

            /// <summary>
            /// Orders a null other before any value. Different cases order by tag, so
            /// AccountMissing &lt; Expired &lt; InvalidVersion; for example, Expired against
            /// InvalidVersion gives 1 - 2 = -1. Two InvalidVersion values compare their versions
            /// through the F# generic comparer, and two values of a data-less case compare as 0.
            /// </summary>
            public int CompareTo(RuleValidationError other)
            {
                if (this == null)
                {
                    return other == null ? 0 : -1;
                }

                if (!(other != null))
                {
                    return 1;
                }

                int thisTag = this is InvalidVersion ? 2 : this is _Expired ? 1 : 0;
                int otherTag = other is InvalidVersion ? 2 : other is _Expired ? 1 : 0;
                return thisTag != otherTag ? thisTag - otherTag : this is InvalidVersion ? 
                    HashCompare.GenericComparisonWithComparerIntrinsic(GenericComparer, ((InvalidVersion)this).item, ((InvalidVersion)other).item) : 0;
            }

            /// <summary>
            /// Casts without a type check, so a non-RuleValidationError argument throws
            /// InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((RuleValidationError)obj);
            }

            /// <summary>
            /// Follows the same tag-then-version order as the typed overload, but uses the supplied
            /// comparer for the version payload. The cast on entry throws for foreign types.
            /// </summary>
            public int CompareTo(object obj, IComparer comparer)
            {
                var rulevalidationError = (RuleValidationError)obj;
                if (this == null)
                {
                    return (RuleValidationError)obj == null ? 0 : -1;
                }

                if (!((RuleValidationError)obj != null))
                {
                    return 1;
                }

                int thisTag = this is InvalidVersion ? 2 : this is _Expired ? 1 : 0;
                int otherTag = rulevalidationError is InvalidVersion ? 2 : rulevalidationError is _Expired ? 1 : 0;
                return thisTag != otherTag ? thisTag - otherTag : this is InvalidVersion ? 
                    HashCompare.GenericComparisonWithComparerIntrinsic(comparer, ((InvalidVersion)this).item, ((InvalidVersion)rulevalidationError).item) : 0;
            }

            /// <summary>
            /// For InvalidVersion the tag 2 is mixed with the version hash: (2 &lt;&lt; 6) + (2
            /// &gt;&gt; 2) = 128 + 0, so the result is -1640531527 + versionHash + 128. This
            /// arithmetic wraps on overflow.
            /// </summary>
            public int GetHashCode(IEqualityComparer comparer)
            {
                if (this == null)
                {
                    return 0;
                }

                if (this is InvalidVersion invalidVersion)
                {
                    int hash = 2;
                    hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, invalidVersion.item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                // InvalidVersion has already returned above, so this yields 1 for Expired and 0
                // for AccountMissing, keeping hashes consistent with tag-based equality.
                return this is InvalidVersion ? 2 : this is _Expired ? 1 : 0;
            }

            public override int GetHashCode()
            {
                return GetHashCode(GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for any object that is not a RuleValidationError. Data-less cases with
            /// equal tags are equal, and InvalidVersion values compare their versions with the
            /// given comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comparer)
            {
                if (this == null)
                {
                    return !(obj != null);
                }

                if (!(obj is RuleValidationError rulevalidationError))
                {
                    return false;
                }

                int thisTag = this is InvalidVersion ? 2 : this is _Expired ? 1 : 0;
                int otherTag = rulevalidationError is InvalidVersion ? 2 : rulevalidationError is _Expired ? 1 : 0;
                return thisTag != otherTag ? false : this is InvalidVersion ? 
                    HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ((InvalidVersion)this).item, ((InvalidVersion)rulevalidationError).item) : true;
            }

            /// <summary>
            /// Maps Expired to ValidationError.Expired and InvalidVersion to NewInvalidVersion with
            /// the same version. Every other instance falls through to
            /// ValidationError.AccountMissing.
            /// </summary>
            internal ValidationError ToValidationError()
            {
                RuleValidationError error = this;
                return !(error is _Expired) ? !(error is InvalidVersion invalidVersion) ? ValidationError.AccountMissing : ValidationError.NewInvalidVersion(invalidVersion.item) : ValidationError.Expired;
            }

            /// <summary>
            /// Uses the same tag test as the other equality methods, with F# equivalence-relation
            /// equality on the version payload; a null other is unequal.
            /// </summary>
            public bool Equals(RuleValidationError other)
            {
                if (this == null)
                {
                    return !(other != null);
                }

                if (!(other != null))
                {
                    return false;
                }

                int thisTag = this is InvalidVersion ? 2 : this is _Expired ? 1 : 0;
                int otherTag = other is InvalidVersion ? 2 : other is _Expired ? 1 : 0;
                return thisTag != otherTag ? false : this is InvalidVersion 
                    ? HashCompare.GenericEqualityERIntrinsic(((InvalidVersion)this).item, ((InvalidVersion)other).item) : true;
            }

            /// <summary>
            /// Delegates to the typed Equals only when obj is a RuleValidationError; anything else,
            /// including null, gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is RuleValidationError ruleValidationError && Equals(ruleValidationError);
            }

            /// <summary>
            /// Case carrying the rule version that the environment exceeded. item is set once in
            /// the constructor, and the Version property reads it.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(InvalidVersionDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class InvalidVersion : RuleValidationError
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Version item;

                [DebuggerNonUserCode]
                internal InvalidVersion(Version version)
                {
                    item = version;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                [DebuggerNonUserCode]
                internal Version Version
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Data-less case; only the AccountMissingInstance singleton is created in this code.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(AccountMissingDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class _AccountMissing : RuleValidationError
            {
                [DebuggerNonUserCode]
                internal _AccountMissing()
                {
                }
            }

            /// <summary>
            /// Data-less case; only the ExpiredInstance singleton is created in this code.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ExpiredDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class _Expired : RuleValidationError
            {
                [DebuggerNonUserCode]
                internal _Expired()
                {
                }
            }

            /// <summary>
            /// Debugger type proxies, one per case, each holding the inspected case object in
            /// Target.
            /// </summary>
            [SpecialName]
            internal sealed class InvalidVersionDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal InvalidVersion Target;

                [DebuggerNonUserCode]
                public InvalidVersionDebugView(InvalidVersion target)
                {
                    Target = target;
                }
            }

            [SpecialName]
            internal sealed class AccountMissingDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _AccountMissing Target;

                [DebuggerNonUserCode]
                public AccountMissingDebugView(_AccountMissing target)
                {
                    Target = target;
                }
            }

            [SpecialName]
            internal sealed class ExpiredDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _Expired Target;

                [DebuggerNonUserCode]
                public ExpiredDebugView(_Expired target)
                {
                    Target = target;
                }
            }
        }

        /// <summary>
        /// Base for all licence rules. IsAccountMatches checks only the account, while Validate
        /// also checks version or expiry. Signature joins the rule's two account hashes.
        /// </summary>
        [Serializable]
        [AbstractClass]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal abstract class Rule
        {
            public abstract string Signature { get; }

            public abstract bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal);
            
            /// <summary>
            /// Contract: return null, the F# None, to accept, or Some error to reject.
            /// </summary>
            public abstract Microsoft.FSharp.Core.FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal);

            internal bool IsValid(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                // F# represents None as null, so this is true exactly when Validate found no
                // error.
                return HashCompare.GenericEqualityIntrinsic(Validate(environmentInfoInternal), null);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal sealed partial class PlusRule : Rule
        {
            /// <summary>
            /// Highest major.minor the rule allows. GetVersion throws if this is null, so Validate
            /// and IsVersionCompatible do too.
            /// </summary>
            internal Version version;

            /// <summary>
            /// Bit flags parsed from a hex string by ParseRule; 0 when that part is absent or
            /// unparsable.
            /// </summary>
            internal Features features;

            /// <summary>
            /// Only SecondHash takes part in matching for this rule kind; FirstHash appears only in
            /// Signature.
            /// </summary>
            internal DesktopRuleAccountHashes accountHashes;

            internal DesktopRuleAccountHashes GetAccountHashes()
            {
                return accountHashes;
            }

            public override string Signature
            {
                get
                {
                    var desktopRuleAccountHashes = accountHashes;
                    // Concatenates FirstHash, a separator from LicenseStrings and SecondHash;
                    // JoinHashes on the hash record builds the same string.
                    return desktopRuleAccountHashes.FirstHash + LicenseStrings.bua(744113694) + desktopRuleAccountHashes.SecondHash;
                }
            }

            internal Version GetVersion()
            {
                // Throws ArgumentNullException, with a parameter name taken from LicenseStrings,
                // rather than returning null.
                return version != null ? version : throw new ArgumentNullException(LicenseStrings.bua(744128330));
            }

            internal Features GetFeatures()
            {
                return features;
            }

            /// <summary>
            /// Gives the same result as AcceptsAnySecondHash: an empty SecondHash means any desktop
            /// account name matches.
            /// </summary>
            internal bool IsSecondHashEmpty()
            {
                return string.Equals(accountHashes.SecondHash, string.Empty);
            }

            /// <summary>
            /// An empty SecondHash matches any account. Otherwise it must equal the account-name
            /// hash or the lowercase account-name hash. A null SecondHash is not treated as empty;
            /// it matches only a null account hash.
            /// </summary>
            internal bool MatchesDesktopAccount(PrivateTypes.DesktopAccountHashes account)
            {
                var secondHashMatches = string.Equals(accountHashes.SecondHash, account.AccountNameHash) || string.Equals(accountHashes.SecondHash, account.AccountNameLowerHash);
                return string.Equals(accountHashes.SecondHash, string.Empty) || secondHashMatches;
            }

            internal bool AcceptsAnySecondHash()
            {
                return string.Equals(accountHashes.SecondHash, string.Empty);
            }

            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                var engine = this;
                // Server environments never match. Any other value is cast to Desktop, and item1
                // holds its account hashes.
                return !(environmentInfoInternal is PrivateTypes.EnvironmentInfoInternal.Server) &&
                       engine.MatchesDesktopAccount(((PrivateTypes.EnvironmentInfoInternal.Desktop) environmentInfoInternal).item1);
            }

            /// <summary>
            /// Compares only Major and Minor, and the environment may not be newer than the rule.
            /// With a rule at 3.2, environment 2.9 passes (lower major), 3.2.7 passes (build
            /// ignored), and 3.3 and 4.0 fail.
            /// </summary>
            internal bool IsVersionCompatible(Version environmentVersion)
            {
                var engine = this;
                return environmentVersion.Major < engine.GetVersion().Major || environmentVersion.Major == engine.GetVersion().Major && environmentVersion.Minor <= engine.GetVersion().Minor;
            }

            /// <summary>
            /// Checks run in a fixed order: environment kind, then account, then version. An
            /// environment that fails on both account and version therefore reports AccountMissing.
            /// This rule has no expiry check.
            /// </summary>
            public override FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                var engine = this;
                if (!(environmentInfoInternal is PrivateTypes.EnvironmentInfoInternal.Desktop))
                {
                    return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                }

                var desktop = (PrivateTypes.EnvironmentInfoInternal.Desktop)environmentInfoInternal;
                // item2 is the environment's version and item1 its desktop account hashes.
                var environmentVersion = desktop.item2;
                var account = desktop.item1;
                if (!engine.MatchesDesktopAccount(account))
                {
                    return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                }

                // The error carries the rule's version, GetVersion, so the caller learns the
                // highest version that is allowed.
                return !engine.IsVersionCompatible(environmentVersion) ? 
                    FSharpOption<RuleValidationError>.Some(RuleValidationError.CreateInvalidVersion(engine.GetVersion())) : null;
            }

            /// <summary>
            /// parts[0] is not read here. Fewer than four parts throws IndexOutOfRangeException,
            /// and new Version throws on a malformed or null parts[3]. The feature part is parsed
            /// as hex with surrounding white space allowed, so " 1A " gives 26. A "0x" prefix, any
            /// non-hex text or a missing fifth part gives 0 instead of an error.
            /// </summary>
            internal static PlusRule ParseRule(string[] parts)
            {
                var desktopRuleAccountHashes = new DesktopRuleAccountHashes(parts[1], parts[2]);
                var ruleVersion = new Version(parts[3]);
                var ruleFeatures = (Features)(int.TryParse(parts.Length > 4 
                                                               ? parts[4]
                                                               : string.Empty, NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, 
                    (IFormatProvider)NumberFormatInfo.CurrentInfo, out int parsedFeatures) ? 
                    parsedFeatures : 0);
                return new PlusRule(desktopRuleAccountHashes, ruleVersion, ruleFeatures);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal sealed partial class ProfessionalRule : Rule
        {
            /// <summary>
            /// The last day the rule is valid. Validation fails only once today's local date is
            /// strictly later.
            /// </summary>
            internal DateTime expirationDate;

            /// <summary>
            /// Both hashes take part in matching, and either may be empty to act as a wildcard.
            /// </summary>
            internal DesktopRuleAccountHashes accountHashes;

            internal DesktopRuleAccountHashes GetAccountHashes()
            {
                return accountHashes;
            }

            public override string Signature
            {
                get
                {
                    var desktopRuleAccountHashes = accountHashes;
                    // Same joined form as the other rules' Signature.
                    return desktopRuleAccountHashes.FirstHash + LicenseStrings.bua(744113694) + desktopRuleAccountHashes.SecondHash;
                }
            }

            internal DateTime GetExpirationDate()
            {
                return expirationDate;
            }

            /// <summary>
            /// True when the rule does not restrict the domain side of the account.
            /// </summary>
            internal bool IsFirstHashEmpty()
            {
                return string.Equals(accountHashes.FirstHash, string.Empty);
            }

            internal bool IsSecondHashEmpty()
            {
                return string.Equals(accountHashes.SecondHash, string.Empty);
            }

            /// <summary>
            /// Same test as IsSecondHashEmpty.
            /// </summary>
            internal bool IsSecondHashUnset()
            {
                return string.Equals(accountHashes.SecondHash, string.Empty);
            }

            /// <summary>
            /// FirstHash matches the domain-name hash or the css hash; SecondHash matches the
            /// account-name hash or its lowercase variant. The rule accepts when both hashes are
            /// empty, when the first matches and the second is empty, when the first is empty and
            /// the second matches, or when both match. For example, FirstHash "" with SecondHash X
            /// accepts only accounts whose name hash or lowercase name hash is X.
            /// </summary>
            internal bool MatchesDesktopAccount(PrivateTypes.DesktopAccountHashes account)
            {
                var secondHashMatches = string.Equals(accountHashes.SecondHash, account.AccountNameHash) || string.Equals(accountHashes.SecondHash, account.AccountNameLowerHash);
                var firstHashMatches = string.Equals(accountHashes.FirstHash, account.DomainNameHash) || string.Equals(accountHashes.FirstHash, account.css);
                var partialMatch = string.Equals(accountHashes.FirstHash, string.Empty) && 
                                   string.Equals(accountHashes.SecondHash, string.Empty) || firstHashMatches && 
                                   string.Equals(accountHashes.SecondHash, string.Empty) || string.Equals(accountHashes.FirstHash, string.Empty) && secondHashMatches;
                return partialMatch || firstHashMatches && secondHashMatches;
            }

            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                var professionalRule = this;
                // Same shape as PlusRule: Server gives false, and anything else is cast to
                // Desktop.
                return !(environmentInfoInternal is PrivateTypes.EnvironmentInfoInternal.Server) && 
                       professionalRule.MatchesDesktopAccount(((PrivateTypes.EnvironmentInfoInternal.Desktop) environmentInfoInternal).item1);
            }

            /// <summary>
            /// Strictly earlier than today's local date, so on the expiration day itself the rule
            /// is not yet expired.
            /// </summary>
            internal bool IsExpired()
            {
                return HashCompare.GenericLessThanIntrinsic(expirationDate, DateTime.Now.Date);
            }

            /// <summary>
            /// Order: environment kind, then account, then expiry, so an account mismatch is
            /// reported before expiry. The expiry test repeats IsExpired inline.
            /// </summary>
            public override FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                var professionalRule = this;
                if (!(environmentInfoInternal is PrivateTypes.EnvironmentInfoInternal.Desktop))
                {
                    return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                }

                var account = ((PrivateTypes.EnvironmentInfoInternal.Desktop)environmentInfoInternal).item1;
                if (!professionalRule.MatchesDesktopAccount(account))
                {
                    return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                }

                DateTime expiration = professionalRule.expirationDate;
                DateTime now = DateTime.Now;
                return HashCompare.GenericLessThanIntrinsic(expiration, now.Date) ? 
                    FSharpOption<RuleValidationError>.Some(RuleValidationError.Expired) : null;
            }

            /// <summary>
            /// Fewer than four parts throws IndexOutOfRangeException. An unparsable date does not
            /// throw; it becomes the current time minus one day, which is always before today's
            /// date, so Validate then reports Expired.
            /// </summary>
            internal static ProfessionalRule ParseRule(string[] parts)
            {
                var desktopRuleAccountHashes = new DesktopRuleAccountHashes(parts[1], parts[2]);
                DateTime parsedDate;
                // Parsing uses the invariant culture with an exact format string from
                // LicenseStrings.
                var dateTime = DateTime.TryParseExact(parts[3], LicenseStrings.bua(744102745), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate) ? 
                    parsedDate : DateTime.Now.AddDays(-1.0);
                return new ProfessionalRule(desktopRuleAccountHashes, dateTime);
            }
        }

        [Serializable]
        [AbstractClass]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal abstract partial class ServerRuleBase : Rule
        {
            /// <summary>
            /// Shared state and checks for both server rule kinds; the subclasses add only their
            /// factories.
            /// </summary>
            internal DateTime expirationDate;

            /// <summary>
            /// FirstHash is compared with the server domain and machine hashes, SecondHash with the
            /// server GUID hash.
            /// </summary>
            internal ServerRuleAccountHashes accountHashes;

            internal ServerRuleAccountHashes GetAccountHashes()
            {
                return accountHashes;
            }

            public override string Signature
            {
                get
                {
                    var serverRuleAccountHashes = accountHashes;
                    // Same joined form as the desktop rules' Signature.
                    return serverRuleAccountHashes.FirstHash + LicenseStrings.bua(744113694) + serverRuleAccountHashes.SecondHash;
                }
            }

            internal DateTime GetExpirationDate()
            {
                return expirationDate;
            }

            internal bool IsFirstHashEmpty()
            {
                return string.Equals(accountHashes.FirstHash, string.Empty);
            }

            internal bool IsSecondHashEmpty()
            {
                return string.Equals(accountHashes.SecondHash, string.Empty);
            }

            /// <summary>
            /// FirstHash may match either the domain hash or the machine hash, while SecondHash
            /// must equal the GUID hash exactly, with no lowercase variant. The same wildcard table
            /// applies as for ProfessionalRule: both empty, first only with second empty, second
            /// only with first empty, or both matching.
            /// </summary>
            internal bool MatchesServerAccount(PrivateTypes.ServerAccountHashes account)
            {
                var domainMatches = string.Equals(accountHashes.FirstHash, account.ServerDomainHash);
                var machineMatches = string.Equals(accountHashes.FirstHash, account.ServerMachineHash);
                var firstHashMatches = domainMatches || machineMatches;
                var secondHashMatches = string.Equals(accountHashes.SecondHash, account.ServerGuidHash);
                var partialMatch = string.Equals(accountHashes.FirstHash, string.Empty) && string.Equals(accountHashes.SecondHash, string.Empty) || 
                                   firstHashMatches && string.Equals(accountHashes.SecondHash, string.Empty) || 
                                   (string.Equals(accountHashes.FirstHash, string.Empty) && secondHashMatches);
                return partialMatch || firstHashMatches && secondHashMatches;
            }

            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                var serverRuleBase = this;
                // Desktop environments never match. Any other value is cast to Server.
                return !(environmentInfoInternal is PrivateTypes.EnvironmentInfoInternal.Desktop) && 
                       serverRuleBase.MatchesServerAccount(((PrivateTypes.EnvironmentInfoInternal.Server)environmentInfoInternal).item);
            }

            /// <summary>
            /// Same strict comparison with today's local date as ProfessionalRule.IsExpired.
            /// </summary>
            internal bool IsExpired()
            {
                return HashCompare.GenericLessThanIntrinsic(expirationDate, DateTime.Now.Date);
            }

            /// <summary>
            /// Mirrors ProfessionalRule.Validate for server environments: kind, then account, then
            /// expiry. A desktop environment always yields AccountMissing.
            /// </summary>
            public override FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal environmentInfoInternal)
            {
                var serverRuleBase = this;
                if (!(environmentInfoInternal is PrivateTypes.EnvironmentInfoInternal.Server))
                {
                    return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                }

                var account = ((PrivateTypes.EnvironmentInfoInternal.Server)environmentInfoInternal).item;
                if (!serverRuleBase.MatchesServerAccount(account))
                {
                    return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                }

                DateTime expiration = serverRuleBase.expirationDate;
                var now = DateTime.Now;
                // Written with the branches inverted, but the outcome is the same as IsExpired:
                // Expired only when the expiration is before today's date.
                return !HashCompare.GenericLessThanIntrinsic(expiration, now.Date) ? 
                    null : FSharpOption<RuleValidationError>.Some(RuleValidationError.Expired);
            }

            /// <summary>
            /// Shared by both server factories. It follows the same index and date-fallback rules
            /// as ProfessionalRule.ParseRule, and returns the hashes and the date as a tuple.
            /// </summary>
            internal static Tuple<ServerRuleAccountHashes, DateTime> ParseAccountAndExpiration(string[] parts)
            {
                var serverRuleAccountHashes = new ServerRuleAccountHashes(parts[1], parts[2]);
                DateTime parsedDate;
                var dateTime = DateTime.TryParseExact(parts[3], LicenseStrings.bua(744102745), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate) ? parsedDate : 
                    DateTime.Now.AddDays(-1.0);
                return new Tuple<ServerRuleAccountHashes, DateTime>(serverRuleAccountHashes, dateTime);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal sealed partial class ServerEnterpriseRule : ServerRuleBase
        {
            /// <summary>
            /// Returns the parser as an F# function value, so callers can store and invoke one
            /// parser per rule kind.
            /// </summary>
            internal static FSharpFunc<string[], ServerEnterpriseRule> CreateFactory()
            {
                return new ServerEnterpriseRuleFactory();
            }
        }

        [Serializable]
        internal sealed class ServerEnterpriseRuleFactory : FSharpFunc<string[], ServerEnterpriseRule>
        {
            [DebuggerNonUserCode]
            internal ServerEnterpriseRuleFactory()
            {
            }

            /// <summary>
            /// Parses parts[1] to parts[3] and then builds the rule; a bad date produces an already
            /// expired rule rather than an exception.
            /// </summary>
            public override ServerEnterpriseRule Invoke(string[] parts)
            {
                var tuple = ServerRuleBase.ParseAccountAndExpiration(parts);
                return CreateServerEnterpriseRule(tuple.Item1, tuple.Item2);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal sealed partial class ServerForTeamsRule : ServerRuleBase
        {
            internal static FSharpFunc<string[], ServerForTeamsRule> CreateFactory()
            {
                return new ServerForTeamsRuleFactory();
            }
        }

        [Serializable]
        internal sealed class ServerForTeamsRuleFactory : FSharpFunc<string[], ServerForTeamsRule>
        {
            [DebuggerNonUserCode]
            internal ServerForTeamsRuleFactory()
            {
            }

            /// <summary>
            /// Same parse path as the enterprise factory; only the constructed type differs.
            /// </summary>
            public override ServerForTeamsRule Invoke(string[] parts)
            {
                var tuple = ServerRuleBase.ParseAccountAndExpiration(parts);
                return CreateServerForTeamsRule(tuple.Item1, tuple.Item2);
            }
        }

        /// <summary>
        /// Module-level constructor helpers called by the two factory Invoke methods.
        /// </summary>
        internal static ServerEnterpriseRule CreateServerEnterpriseRule(ServerRuleAccountHashes accountHashes, DateTime expirationDate)
        {
            return new ServerEnterpriseRule(accountHashes, expirationDate);
        }

        internal static ServerForTeamsRule CreateServerForTeamsRule(ServerRuleAccountHashes accountHashes, DateTime expirationDate)
        {
            return new ServerForTeamsRule(accountHashes, expirationDate);
        }

        /// <summary>
        /// Record holding a desktop rule's two hashes, with ordinal structural equality and
        /// ordering. The fields are writable and feed the hash code, so changing them after the
        /// record is used as a key breaks lookups.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class DesktopRuleAccountHashes : IEquatable<DesktopRuleAccountHashes>, IStructuralEquatable, 
            IComparable<DesktopRuleAccountHashes>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string FirstHash;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string SecondHash;

            internal DesktopRuleAccountHashes(string firstHash, string secondHash)
            {
                FirstHash = firstHash;
                SecondHash = secondHash;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string FirstHashValue
            {
                get
                {
                    return FirstHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal string SecondHashValue
            {
                get
                {
                    return SecondHash;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(
                    (PrintfFormat<FSharpFunc<DesktopRuleAccountHashes, string>, Unit, string, string>)
                    new PrintfFormat<FSharpFunc<DesktopRuleAccountHashes, string>, Unit, string, string, 
                        DesktopRuleAccountHashes>(LicenseStrings.bua(744098730)))
                    .Invoke(this);
            }

            /// <summary>
            /// A null other sorts first. Otherwise the records compare ordinally by FirstHash, and
            /// only on a tie by SecondHash.
            /// </summary>
            public int CompareTo(DesktopRuleAccountHashes other)
            {
                if (this == null)
                {
                    return other == null ? 0 : -1;
                }

                if (!(other != null))
                {
                    return 1;
                }

                _ = GenericComparer;
                var firstComparison = string.CompareOrdinal(FirstHash, other.FirstHash);
                return firstComparison != 0 ? firstComparison : string.CompareOrdinal(SecondHash, other.SecondHash);
            }

            /// <summary>
            /// Casts without checking, so a foreign type throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((DesktopRuleAccountHashes)obj);
            }

            /// <summary>
            /// Orders the same way as the typed overload: ordinal comparison on FirstHash, then
            /// SecondHash.
            /// </summary>
            public int CompareTo(object obj, IComparer comparer)
            {
                var desktopRuleAccountHashes = (DesktopRuleAccountHashes)obj;
                if (this == null)
                {
                    return (DesktopRuleAccountHashes)obj == null ? 0 : -1;
                }

                if (!((DesktopRuleAccountHashes)obj != null))
                {
                    return 1;
                }

                var firstComparison = string.CompareOrdinal(FirstHash, desktopRuleAccountHashes.FirstHash);
                return firstComparison != 0 ? firstComparison : string.CompareOrdinal(SecondHash, desktopRuleAccountHashes.SecondHash);
            }

            /// <summary>
            /// Combines SecondHash first, then FirstHash. With hash starting at 0, the first step
            /// gives seed + secondHash, and the result is seed + firstHash + (step &lt;&lt; 6) +
            /// (step &gt;&gt; 2). A null string contributes 0, and string hash codes should not be
            /// persisted across processes.
            /// </summary>
            public int GetHashCode(IEqualityComparer comparer)
            {
                if (this == null)
                {
                    return 0;
                }

                var hash = 0;
                var seed = -1640531527;
                var second = SecondHash;
                hash = seed + ((second == null ? 0 : second.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                var first = FirstHash;
                return seed + ((first == null ? 0 : first.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            }

            public override int GetHashCode()
            {
                return GetHashCode(GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for any object that is not a DesktopRuleAccountHashes; otherwise both
            /// fields must be equal as strings.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comparer)
            {
                if (this == null)
                {
                    return !(obj != null);
                }

                if (!(obj is DesktopRuleAccountHashes desktopRuleAccountHashes))
                {
                    return false;
                }

                return string.Equals(FirstHash, desktopRuleAccountHashes.FirstHash) && 
                       string.Equals(SecondHash, desktopRuleAccountHashes.SecondHash);
            }

            /// <summary>
            /// Builds the same string as the rules' Signature property.
            /// </summary>
            internal string JoinHashes()
            {
                return FirstHash + LicenseStrings.bua(744113694) + SecondHash;
            }

            /// <summary>
            /// Ordinal string equality on both fields, with a null other unequal; this matches the
            /// hash code.
            /// </summary>
            public bool Equals(DesktopRuleAccountHashes other)
            {
                if (this == null)
                {
                    return !(other != null);
                }

                return other != null && string.Equals(FirstHash, other.FirstHash) && string.Equals(SecondHash, other.SecondHash);
            }

            /// <summary>
            /// A non-matching type or null gives false before the typed Equals runs.
            /// </summary>
            public override bool Equals(object obj)
            {
                object candidate = obj as DesktopRuleAccountHashes;
                return candidate is DesktopRuleAccountHashes desktopRuleAccountHashes1 && Equals(desktopRuleAccountHashes1);
            }
        }

        /// <summary>
        /// Same record shape and semantics as DesktopRuleAccountHashes, used by the server rules.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class ServerRuleAccountHashes : IEquatable<ServerRuleAccountHashes>, 
            IStructuralEquatable, IComparable<ServerRuleAccountHashes>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string FirstHash;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string SecondHash;

            internal ServerRuleAccountHashes(string firstHash, string secondHash)
            {
                FirstHash = firstHash;
                SecondHash = secondHash;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string FirstHashValue
            {
                get
                {
                    return FirstHash;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal string SecondHashValue
            {
                get
                {
                    return SecondHash;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(
                    (PrintfFormat<FSharpFunc<ServerRuleAccountHashes, string>, Unit, string, string>)
                    new PrintfFormat<FSharpFunc<ServerRuleAccountHashes, string>, Unit, string, string, 
                        ServerRuleAccountHashes>(LicenseStrings.bua(744098730)))
                    .Invoke(this);
            }

            /// <summary>
            /// Null first, then ordinal comparison on FirstHash, then on SecondHash.
            /// </summary>
            public int CompareTo(ServerRuleAccountHashes other)
            {
                if (this == null)
                {
                    return other == null ? 0 : -1;
                }

                if (!(other != null))
                {
                    return 1;
                }

                _ = GenericComparer;
                var firstComparison = string.CompareOrdinal(FirstHash, other.FirstHash);
                return firstComparison != 0 ? firstComparison : string.CompareOrdinal(SecondHash, other.SecondHash);
            }

            public int CompareTo(object obj)
            {
                return CompareTo((ServerRuleAccountHashes)obj);
            }

            /// <summary>
            /// The cast throws for foreign types, and the order is the same as the typed overload.
            /// </summary>
            public int CompareTo(object obj, IComparer comparer)
            {
                var serverRuleAccountHashes = (ServerRuleAccountHashes)obj;
                if (this == null)
                {
                    return (ServerRuleAccountHashes)obj == null ? 0 : -1;
                }

                if (!((ServerRuleAccountHashes)obj != null))
                {
                    return 1;
                }

                var firstComparison = string.CompareOrdinal(FirstHash, serverRuleAccountHashes.FirstHash);
                return firstComparison != 0 ? firstComparison : string.CompareOrdinal(SecondHash, serverRuleAccountHashes.SecondHash);
            }

            /// <summary>
            /// Same mixing as the desktop record: SecondHash is folded in first, then FirstHash on
            /// top, with null strings contributing 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comparer)
            {
                if (this == null)
                {
                    return 0;
                }

                var hash = 0;
                var seed = -1640531527;
                var second = SecondHash;
                hash = seed + ((second == null ? 0 : second.GetHashCode()) + ((hash << 6) + (hash >> 2)));
                var first = FirstHash;
                return seed + ((first == null ? 0 : first.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            }

            public override int GetHashCode()
            {
                return GetHashCode(GenericEqualityComparer);
            }

            /// <summary>
            /// Returns false for other types; otherwise both hash strings must be equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comparer)
            {
                if (this == null)
                {
                    return !(obj != null);
                }

                if (!(obj is ServerRuleAccountHashes serverRuleAccountHashes))
                {
                    return false;
                }

                return string.Equals(FirstHash, serverRuleAccountHashes.FirstHash) && 
                       string.Equals(SecondHash, serverRuleAccountHashes.SecondHash);
            }

            /// <summary>
            /// Produces the same joined form as ServerRuleBase.Signature.
            /// </summary>
            internal string JoinHashes()
            {
                return FirstHash + LicenseStrings.bua(744113694) + SecondHash;
            }

            /// <summary>
            /// Both fields must be equal as strings, and a null other is unequal.
            /// </summary>
            public bool Equals(ServerRuleAccountHashes other)
            {
                if (this == null)
                {
                    return !(other != null);
                }

                return other != null && string.Equals(FirstHash, other.FirstHash) && string.Equals(SecondHash, other.SecondHash);
            }

            /// <summary>
            /// Returns false for null or any other type; otherwise it defers to the typed Equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                object candidate = obj as ServerRuleAccountHashes;
                return candidate is ServerRuleAccountHashes serverRuleAccountHashes1 && Equals(serverRuleAccountHashes1);
            }
        }
    }
}
