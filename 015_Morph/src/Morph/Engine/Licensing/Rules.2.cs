/*
 * Defines the per-rule licence checks that run against the current environment. Each Rule subclass
 * decides whether it is bound to the current desktop account or server through IsAccountMatches.
 * Validate then returns null (F# None) on success, or Some RuleValidationError naming the first
 * failed check. The account check always runs before the version or expiry check. Deserialize
 * methods build rules from a split string array: indexes 1 and 2 hold a hash pair, index 3 holds a
 * version or a yyyyMMdd date, and index 0 is not read here. RuleValidationError and the two
 * hash-pair classes provide value equality, ordering and hashing, and ToLicenseError maps rule
 * errors onto ValidationError.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.Licensing
{
    internal static partial class Rules
    {
        /// <summary>
        /// Represents a summarized result of validating an active status of a specific rule.
        /// </summary>
        [Serializable]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class RuleValidationError : IEquatable<RuleValidationError>, System.Collections.IStructuralEquatable, IComparable<RuleValidationError>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The AccountMissing case carries no data, so the AccountMissing property hands out
            /// this one shared instance instead of allocating a new object each time.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RuleValidationError _unique_AccountMissing = new _AccountMissing();

            /// <summary>
            /// The constructor is internal, so only types in this assembly can derive from this
            /// class. The members below recognise only the nested _AccountMissing, _Expired and
            /// InvalidVersion cases.
            /// </summary>
            internal RuleValidationError()
            {
            }

            /// <summary>
            /// The rule was not matched to the current computer and user account.
            /// </summary>
            internal static RuleValidationError AccountMissing => _unique_AccountMissing;
            /// <summary>
            /// The case is tested by runtime type, not by reference to the shared instance, so any
            /// _AccountMissing object counts as this case.
            /// </summary>
            internal bool IsAccountMissing => this is RuleValidationError._AccountMissing;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly RuleValidationError _unique_Expired = new _Expired();

            /// <summary>
            /// License has expired.
            /// </summary>
            internal static RuleValidationError Expired => _unique_Expired;
            /// <summary>
            /// Same type-based test for the Expired case; the _unique_Expired instance is not
            /// required for it to be true.
            /// </summary>
            internal bool IsExpired => this is RuleValidationError._Expired;

            /// <summary>
            /// License is not supported by the current version of the application.
            /// </summary>
            internal static RuleValidationError NewInvalidVersion(Version item) => new InvalidVersion(item);
            /// <summary>
            /// Unlike the other two cases, NewInvalidVersion creates a new object for each call and
            /// stores the given Version. Equality, ordering and hashing for this case therefore
            /// look at that payload.
            /// </summary>
            internal bool IsInvalidVersion => this is RuleValidationError.InvalidVersion;

            /// <summary>
            /// Tag is the numeric case index that CompareTo, hashing and both Equals overloads rely
            /// on: AccountMissing is 0, Expired is 1 and InvalidVersion is 2. Any instance that is
            /// neither InvalidVersion nor _Expired falls through to 0.
            /// </summary>
            internal int Tag
            {
                get
                {
                    if (this is RuleValidationError.InvalidVersion)
                    {
                        return 2;
                    }
                    else if (this is RuleValidationError._Expired)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal object __DebugDisplay()
            {
                // Debugger display text comes from F# printf-style %A structured formatting
                // applied to this value.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RuleValidationError, string>>(new PrintfFormat<FSharpFunc<RuleValidationError, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // ToString also uses F# %A structured formatting with the + flag, so the exact
                // text follows that formatter's rules for this object.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RuleValidationError, string>>(new PrintfFormat<FSharpFunc<RuleValidationError, string>, Unit, string, string, RuleValidationError>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Ordering is by Tag first, so AccountMissing sorts before Expired, which sorts before
            /// InvalidVersion. Two InvalidVersion values are ordered by their Version using F#
            /// generic comparison. Example: Expired.CompareTo(NewInvalidVersion(v)) reaches the tag
            /// branch and returns 1 - 2 = -1.
            /// </summary>
            public int CompareTo(RuleValidationError obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.Tag;
                        int tag = obj.Tag;
                        if (num == tag)
                        {
                            if (this is RuleValidationError.InvalidVersion)
                            {
                                RuleValidationError.InvalidVersion invalidVersion = (RuleValidationError.InvalidVersion)this;
                                RuleValidationError.InvalidVersion invalidVersion2 = (RuleValidationError.InvalidVersion)obj;
                                // Both casts succeed because equal tags guarantee obj is also an
                                // InvalidVersion.
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(LanguagePrimitives.GenericComparer, invalidVersion.item, invalidVersion2.item);
                            }
                            // Two AccountMissing values, or two Expired values, always compare as
                            // equal because the cases carry no data.
                            return 0;
                        }
                        else
                        {
                            // Tags lie in the range 0 to 2, so this difference is between -2 and 2
                            // and cannot overflow. Only its sign carries the ordering.
                            return num - tag;
                        }
                    }
                    else
                    {
                        // A null argument sorts below any instance, so a non-null value compares
                        // as greater.
                        return 1;
                    }
                }
                else if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException when obj is some other type. A null obj
                // passes through the cast and yields 1.
                return this.CompareTo((RuleValidationError)obj);
            }

            /// <summary>
            /// This overload uses the same order as CompareTo(RuleValidationError). The only
            /// difference is that version payloads are compared with the supplied comparer, so
            /// structural-comparison callers control how versions order.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                RuleValidationError obj2 = (RuleValidationError)obj;
                if (this != null)
                {
                    if ((RuleValidationError)obj != null)
                    {
                        int num = this.Tag;
                        int tag = obj2.Tag;
                        if (num == tag)
                        {
                            if (this is RuleValidationError.InvalidVersion)
                            {
                                RuleValidationError.InvalidVersion invalidVersion = (RuleValidationError.InvalidVersion)this;
                                RuleValidationError.InvalidVersion invalidVersion2 = (RuleValidationError.InvalidVersion)obj2;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(comp, invalidVersion.item, invalidVersion2.item);
                            }
                            return 0;
                        }
                        else
                        {
                            return num - tag;
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if ((RuleValidationError)obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// The data-less cases hash to their Tag value, 0 or 1. InvalidVersion mixes its tag
            /// into the version hash. With num = 2, (2 &lt;&lt; 6) + (2 &gt;&gt; 2) = 128 + 0, so
            /// the result is the constant plus the version hash plus 128.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is RuleValidationError.InvalidVersion)
                    {
                        RuleValidationError.InvalidVersion invalidVersion = (RuleValidationError.InvalidVersion)this;
                        num = 2;
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comp, invalidVersion.item) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    // Only AccountMissing and Expired reach this line, and they return their tag
                    // values.
                    return (this is RuleValidationError.InvalidVersion) ? 2 : ((this is RuleValidationError._Expired) ? 1 : 0);
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // The parameterless hash goes through the F# generic equality comparer, so
                // hash-based collections agree with Equals for all three cases.
                return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Values are structurally equal only when their tags match. For InvalidVersion, the
            /// two versions are then compared with comp. An obj that is null or of another type
            /// gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    RuleValidationError rhs = obj as RuleValidationError;
                    if (rhs != null)
                    {
                        int tag = this.Tag;
                        int tag2 = rhs.Tag;
                        if (tag == tag2)
                        {
                            if (this is RuleValidationError.InvalidVersion)
                            {
                                RuleValidationError.InvalidVersion invalidVersion = (RuleValidationError.InvalidVersion)this;
                                RuleValidationError.InvalidVersion invalidVersion2 = (RuleValidationError.InvalidVersion)rhs;
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comp, invalidVersion.item, invalidVersion2.item);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Converts a rule-level error into the engine-wide ValidationError. Expired maps to
            /// Expired, and InvalidVersion maps to a new InvalidVersion with the same Version.
            /// Every other value, which means AccountMissing, becomes
            /// ValidationError.AccountMissing.
            /// </summary>
            internal ValidationError ToLicenseError => ((RuleValidationError)this) is RuleValidationError._Expired ? ValidationError.Expired : ((RuleValidationError)this is RuleValidationError.InvalidVersion
        ? ValidationError.NewInvalidVersion((Version)((RuleValidationError.InvalidVersion)this).item)
        : ValidationError.AccountMissing);

            /// <summary>
            /// Typed equality follows the same tag-then-payload rule as Equals(object, comp), but
            /// compares versions with F# generic equality instead of a caller-supplied comparer.
            /// </summary>
            public bool Equals(RuleValidationError obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this.Tag;
                        int tag = obj.Tag;
                        if (num == tag)
                        {
                            if (this is RuleValidationError.InvalidVersion)
                            {
                                RuleValidationError.InvalidVersion invalidVersion = (RuleValidationError.InvalidVersion)this;
                                RuleValidationError.InvalidVersion invalidVersion2 = (RuleValidationError.InvalidVersion)obj;
                                // The cast of obj is valid because equal tags mean both values are
                                // InvalidVersion.
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Version>(invalidVersion.item, invalidVersion2.item);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Returns false for null or for objects that are not RuleValidationError; otherwise it
            /// defers to the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                RuleValidationError rhs = obj as RuleValidationError;
                if (rhs != null)
                {
                    return this.Equals(rhs);
                }
                return false;
            }

            /// <summary>
            /// Data-less case class. The base type keeps one shared instance of it in
            /// _unique_AccountMissing.
            /// </summary>
            [Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Diagnostics.DebuggerTypeProxy(typeof(AccountMissingDebugView))]
            internal class _AccountMissing : RuleValidationError
            {
                internal _AccountMissing()
                {
                }
            }

            /// <summary>
            /// Data-less case class for an expired licence. The base type keeps one shared instance
            /// of it in _unique_Expired.
            /// </summary>
            [Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Diagnostics.DebuggerTypeProxy(typeof(ExpiredDebugView))]
            internal class _Expired : RuleValidationError
            {
                internal _Expired()
                {
                }
            }

            /// <summary>
            /// Case holding a Version. In this file, PlusRule.Validate fills it from the rule's own
            /// Version member, not from the application version found in the environment.
            /// </summary>
            [Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Diagnostics.DebuggerTypeProxy(typeof(InvalidVersionDebugView))]
            internal class InvalidVersion : RuleValidationError
            {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly Version item;

                /// <summary>
                /// The constructor stores the version as given, without checking it.
                /// </summary>
                internal InvalidVersion(Version item)
                {
                    this.item = item;
                }

                /// <summary>
                /// Read-only accessor for the stored version, used by code that inspects this case
                /// from outside.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                internal Version Item => item;
            }

            /// <summary>
            /// Debugger proxy for the AccountMissing case. The DebuggerTypeProxy attribute on
            /// _AccountMissing makes the debugger show this view, and its _obj field is hidden, so
            /// nothing is listed.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal class AccountMissingDebugView
            {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal _AccountMissing _obj;

                public AccountMissingDebugView(_AccountMissing obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// Debugger proxy for the Expired case. Like the AccountMissing view, it hides its _obj
            /// field and exposes no members.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal class ExpiredDebugView
            {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal _Expired _obj;

                public ExpiredDebugView(_Expired obj)
                {
                    this._obj = obj;
                }
            }

            /// <summary>
            /// Debugger proxy for InvalidVersion. Its Item property is the only member visible in
            /// the debugger, so the carried version shows directly.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal class InvalidVersionDebugView
            {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal InvalidVersion _obj;

                public InvalidVersionDebugView(InvalidVersion obj)
                {
                    this._obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public Version Item => this._obj.item;
            }
        }

        /// <summary>
        /// Common base for licence rules. Every rule answers two questions for an
        /// EnvironmentInfoInternal: whether it belongs to this account, and whether it is currently
        /// valid.
        /// </summary>
        [Serializable]
        internal abstract class Rule
        {
            /// <summary>
            /// Reports only whether the rule is bound to the current account or machine. No expiry
            /// or version check is made here.
            /// </summary>
            public abstract bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal envInfo);

            /// <summary>
            /// Returns null (F# None) when the rule passes, or Some error describing the first
            /// failed check.
            /// </summary>
            public abstract FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal envInfo);
        }

        [Serializable]
        internal partial class PlusRule : Rule
        {
            /// <summary>
            /// The version this rule is tied to. In Deserialize it is parsed from index 3 of the
            /// rule items.
            /// </summary>
            internal Version version;
            /// <summary>
            /// Feature flags parsed from an optional hex field at index 4. The value is 0 when that
            /// field is missing or does not parse.
            /// </summary>
            internal Features features;
            /// <summary>
            /// Of this pair, only AccountNameHash takes part in matching for this rule.
            /// DomainNameHash is stored but not compared.
            /// </summary>
            internal DesktopRuleAccountHashes accountHashes;

            /// <summary>
            /// Only desktop environments can match, so a Server environment returns false. Anything
            /// that is not Server is cast to Desktop.
            /// </summary>
            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal envInfo)
            {
                if (envInfo is PrivateTypes.EnvironmentInfoInternal.Server)
                {
                    return false;
                }
                else
                {
                    PrivateTypes.EnvironmentInfoInternal.Desktop desktop = (PrivateTypes.EnvironmentInfoInternal.Desktop)envInfo;
                    // Item1 of the desktop case is the set of account hashes for the current user.
                    return this._IsAccountMatches(desktop.Item1);
                }
            }

            internal bool _IsAccountMatches(PrivateTypes.DesktopAccountHashes accHashes)
            {
                // The rule's account hash may equal either the current user's hash or a
                // user-groups hash. Example: rule hash "A" against UsersHash "B" and
                // UserGroupsHash "A" gives true.
                bool flag = (accountHashes.AccountNameHash == accHashes.UsersHash) || (accountHashes.AccountNameHash == accHashes.UserGroupsHash);
                bool result;
                // An empty rule account hash acts as a wildcard and matches any desktop account. A
                // null hash is not equal to "", so it still goes through the comparison.
                if (accountHashes.AccountNameHash != "")
                {
                    result = flag;
                }
                else
                {
                    result = true;
                }
                return result;
            }

            /// <summary>
            /// Checks the account first, then the supported version. A rule for another account
            /// therefore reports AccountMissing even if its version is also unsupported. A Server
            /// environment falls through to AccountMissing.
            /// </summary>
            public override FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal envInfo)
            {
                if (envInfo is PrivateTypes.EnvironmentInfoInternal.Desktop)
                {
                    PrivateTypes.EnvironmentInfoInternal.Desktop desktop = ((PrivateTypes.EnvironmentInfoInternal.Desktop)envInfo);
                    PrivateTypes.DesktopAccountHashes item = desktop.Item1;
                    // Item2 is the application version from the environment. IsSupportedVersion
                    // tests it against this rule.
                    Version item2 = desktop.Item2;

                    // find account and bail out if none match
                    if (!this._IsAccountMatches(item))
                    {
                        return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                    }

                    // Check supported version
                    if (!this.IsSupportedVersion(item2))
                    {
                        // The error carries this rule's Version rather than the environment's
                        // version item2.
                        return FSharpOption<RuleValidationError>.Some(RuleValidationError.NewInvalidVersion(this.Version));
                    }

                    // null is F# None, meaning the rule passed both checks.
                    return null;
                }
                return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
            }

            /// <summary>
            /// Expects at least four items, otherwise the array access throws
            /// IndexOutOfRangeException. Index 1 becomes the domain hash, index 2 the account hash,
            /// and index 3 is parsed by System.Version, which throws on text such as "1" that lacks
            /// a minor part.
            /// </summary>
            internal static PlusRule Deserialize(string[] ruleItems)
            {
                DesktopRuleAccountHashes accountHashes = new DesktopRuleAccountHashes(ruleItems[1], ruleItems[2]);
                Version version = new Version(ruleItems[3]);
                int features;
                // Index 4 is optional and parsed as hex. Example: "1A" gives 26, while a missing
                // or non-hex value gives 0. HexNumber does not accept a "0x" prefix, so "0x1A"
                // also ends up as 0.
                bool parsed = int.TryParse(ruleItems.Length > 4 ? ruleItems[4] : string.Empty, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out features);
                return new PlusRule(accountHashes, version, (Features)(parsed ? features : 0));
            }
        }

        [Serializable]
        internal partial class ProfessionalRule : Rule
        {
            /// <summary>
            /// Last valid day of the licence, parsed from a yyyyMMdd field. It is compared against
            /// today's local date.
            /// </summary>
            internal DateTime expirationDate;
            /// <summary>
            /// Unlike PlusRule, both hashes in this pair take part in matching.
            /// </summary>
            internal DesktopRuleAccountHashes accountHashes;

            /// <summary>
            /// Desktop-only, like PlusRule: a Server environment never matches, and any other value
            /// is treated as Desktop.
            /// </summary>
            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal envInfo)
            {
                if (envInfo is PrivateTypes.EnvironmentInfoInternal.Server)
                {
                    return false;
                }
                else
                {
                    PrivateTypes.EnvironmentInfoInternal.Desktop desktop = (PrivateTypes.EnvironmentInfoInternal.Desktop)envInfo;
                    return this._IsAccountMatches(desktop.Item1);
                }
            }

            internal bool _IsAccountMatches(PrivateTypes.DesktopAccountHashes accHashes)
            {
                // The account matches when the rule's account hash equals the user's hash or a
                // user-groups hash.
                bool flag = (accountHashes.AccountNameHash == accHashes.UsersHash) || (accountHashes.AccountNameHash == accHashes.UserGroupsHash);
                // The domain matches when the rule's domain hash equals the machine's domain hash
                // or a domain-groups hash.
                bool flag2 = (accountHashes.DomainNameHash == accHashes.DomainNameHash) || (accountHashes.DomainNameHash == accHashes.DomainGroupsHash);
                bool flag3 = accountHashes.AccountNameHash == "";
                bool flag4 = accountHashes.DomainNameHash == "";
                bool result;
                // Empty hashes act as wildcards. Both empty matches any desktop. An empty account
                // needs only the domain to match, and an empty domain needs only the account to
                // match. Example: account "" with a non-matching domain gives false here and again
                // below.
                result = (flag3 && flag4) || (flag3 && flag2) || (flag4 && flag);
                if (result)
                {
                    return true;
                }
                // Both hashes are set, so both the domain and the account must match.
                if (flag2)
                {
                    return flag;
                }
                return false;
            }

            /// <summary>
            /// True from the day after expirationDate onward. Validate repeats the same comparison
            /// inline instead of reading this property.
            /// </summary>
            internal bool IsExpired => expirationDate < DateTime.Now.Date;

            /// <summary>
            /// Checks the account first, then expiry, so a rule for another account never reports
            /// Expired. A Server environment gives AccountMissing.
            /// </summary>
            public override FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal envInfo)
            {

                if (envInfo is PrivateTypes.EnvironmentInfoInternal.Desktop)
                {
                    PrivateTypes.EnvironmentInfoInternal.Desktop desktop = ((PrivateTypes.EnvironmentInfoInternal.Desktop)envInfo);
                    PrivateTypes.DesktopAccountHashes item = desktop.Item1;

                    // find account and bail out if none match
                    if (!this._IsAccountMatches(item))
                    {
                        return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                    }

                    // Check expiration, it should not be before today
                    if (expirationDate < DateTime.Now.Date)
                    {
                        return FSharpOption<RuleValidationError>.Some(RuleValidationError.Expired);
                    }

                    return null;
                }
                return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
            }

            /// <summary>
            /// Index 3 must exist. The date is parsed exactly as yyyyMMdd with the invariant
            /// culture, so separators or a two-digit year make parsing fail.
            /// </summary>
            internal static ProfessionalRule Deserialize(string[] ruleItems)
            {
                DesktopRuleAccountHashes accountHashes = new DesktopRuleAccountHashes(ruleItems[1], ruleItems[2]);
                DateTime date;
                bool expirationDate = DateTime.TryParseExact(ruleItems[3], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
                // On parse failure, the expiry becomes yesterday at the current time of day, which
                // is earlier than today's midnight. The rule therefore fails Validate with Expired
                // instead of Deserialize throwing.
                return new ProfessionalRule(accountHashes, expirationDate ? date : DateTime.Now.AddDays(-1.0));
            }
        }

        /// <summary>
        /// Shared data and logic for the server rule kinds. The subclasses below differ only in
        /// their factory.
        /// </summary>
        [Serializable]
        internal abstract class ServerRuleBase : Rule
        {
            internal DateTime expirationDate;
            /// <summary>
            /// A machine-or-domain hash paired with a server GUID hash, matched against the
            /// server's own hashes.
            /// </summary>
            internal ServerRuleAccountHashes accountHashes;

            /// <summary>
            /// Mirrors the desktop rules: a Desktop environment never matches, and any other value
            /// is treated as Server.
            /// </summary>
            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal envInfo)
            {
                if (envInfo is PrivateTypes.EnvironmentInfoInternal.Desktop)
                {
                    return false;
                }
                else
                {
                    PrivateTypes.EnvironmentInfoInternal.Server server = ((PrivateTypes.EnvironmentInfoInternal.Server)envInfo);
                    return this._IsAccountMatches(server.Item);
                }
            }

            internal bool _IsAccountMatches(PrivateTypes.ServerAccountHashes accHashes)
            {
                // The rule's single machine-or-domain hash may match either the machine name hash
                // or the domain name hash of the server.
                bool flag = (accountHashes.MachineOrDomainNameHash == accHashes.MachineNameHash) || (accountHashes.MachineOrDomainNameHash == accHashes.DomainNameHash);
                // The server GUID hash must match exactly; it has no group alternative.
                bool flag2 = (accountHashes.ServerGuidHash == accHashes.ServerGuidHash);
                bool flag3 = (accountHashes.MachineOrDomainNameHash == "");
                bool flag4 = (accountHashes.ServerGuidHash == "");
                bool result;
                // Empty hashes act as wildcards, as in ProfessionalRule. Both empty matches any
                // server, and either empty leaves only the other to match.
                result = (flag3 && flag4) || (flag && flag4) || (flag3 && flag2);
                if (result)
                {
                    return true;
                }
                // Both hashes are set, so both the machine-or-domain hash and the GUID hash must
                // match.
                if (flag)
                {
                    return flag2;
                }
                return false;
            }

            internal bool IsExpired => expirationDate < DateTime.Now.Date;

            /// <summary>
            /// Same order as the desktop rules: account first, then expiry. A Desktop environment
            /// gives AccountMissing.
            /// </summary>
            public override FSharpOption<RuleValidationError> Validate(PrivateTypes.EnvironmentInfoInternal envInfo)
            {
                if (envInfo is PrivateTypes.EnvironmentInfoInternal.Server)
                {
                    PrivateTypes.ServerAccountHashes serverAccountHashes = ((PrivateTypes.EnvironmentInfoInternal.Server)envInfo).Item;

                    // find account and bail out if none match
                    if (!this._IsAccountMatches(serverAccountHashes))
                    {
                        return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
                    }

                    // Check expiration, it should not be before today
                    if (expirationDate < DateTime.Now.Date)
                    {
                        return FSharpOption<RuleValidationError>.Some(RuleValidationError.Expired);
                    }

                    return null;
                }
                return FSharpOption<RuleValidationError>.Some(RuleValidationError.AccountMissing);
            }

            /// <summary>
            /// Returns the parsed pieces instead of a rule, so each subclass factory can build its
            /// own type. Index 1 is the machine-or-domain hash, index 2 is the GUID hash, and index
            /// 3 is a yyyyMMdd date.
            /// </summary>
            internal static Tuple<ServerRuleAccountHashes, DateTime> Deserialize(string[] ruleItems)
            {
                ServerRuleAccountHashes accountHashes = new ServerRuleAccountHashes(ruleItems[1], ruleItems[2]);

                DateTime date;
                bool expirationDate = DateTime.TryParseExact(ruleItems[3], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
                // An unparsable date again falls back to yesterday, so the built rule is already
                // expired.
                return new Tuple<ServerRuleAccountHashes, DateTime>(accountHashes, expirationDate ? date : DateTime.Now.AddDays(-1.0));
            }
        }

        [Serializable]
        internal class ServerEnterpriseRule : ServerRuleBase
        {
            /// <summary>
            /// Exposed as an F# function value so callers can pass it where an FSharpFunc is
            /// expected. Each access creates a new factory object.
            /// </summary>
            internal static FSharpFunc<string[], ServerEnterpriseRule> Deserialize => new ServerEnterpriseRuleFactory();
        }

        [Serializable]
        internal sealed class ServerEnterpriseRuleFactory : FSharpFunc<string[], ServerEnterpriseRule>
        {
            internal ServerEnterpriseRuleFactory()
            {
            }
            /// <summary>
            /// Parses the shared fields with ServerRuleBase.Deserialize, then passes the hashes and
            /// date to Rules.bfr and returns that result unchanged.
            /// </summary>
            public override ServerEnterpriseRule Invoke(string[] x)
            {
                Tuple<ServerRuleAccountHashes, DateTime> tuple = ServerRuleBase.Deserialize(x);
                return Rules.bfr(tuple.Item1, tuple.Item2);
            }
        }

        [Serializable]
        internal class ServerForTeamsRule : ServerRuleBase
        {
            /// <summary>
            /// Same pattern as ServerEnterpriseRule: a fresh function object on each access,
            /// producing ServerForTeamsRule values.
            /// </summary>
            internal static FSharpFunc<string[], ServerForTeamsRule> Deserialize => new ServerForTeamsRuleFactory();
        }

        [Serializable]
        internal sealed class ServerForTeamsRuleFactory : FSharpFunc<string[], ServerForTeamsRule>
        {
            internal ServerForTeamsRuleFactory()
            {
            }
            /// <summary>
            /// Parses the shared fields, then passes the hashes and date to Rules.bfs and returns
            /// its result unchanged.
            /// </summary>
            public override ServerForTeamsRule Invoke(string[] x)
            {
                Tuple<ServerRuleAccountHashes, DateTime> tuple = ServerRuleBase.Deserialize(x);
                return Rules.bfs(tuple.Item1, tuple.Item2);
            }
        }

        /// <summary>
        /// A domain hash and account hash pair with value equality and ordinal ordering. The
        /// backing fields are internal and writable within the assembly, so the pair is not
        /// guaranteed to stay unchanged.
        /// </summary>
        [Serializable]
        internal sealed class DesktopRuleAccountHashes : IEquatable<DesktopRuleAccountHashes>, System.Collections.IStructuralEquatable, IComparable<DesktopRuleAccountHashes>, IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// The domain hash comes first: the constructor takes it first, and Deserialize passes
            /// ruleItems[1] here.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string DomainNameHashValue;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string AccountNameHashValue;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string DomainNameHash => this.DomainNameHashValue;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal string AccountNameHash => this.AccountNameHashValue;


            /// <summary>
            /// Stores both hashes as given. A null hash is never equal to "", so the rules'
            /// matching does not treat null as a wildcard.
            /// </summary>
            internal DesktopRuleAccountHashes(string domainNameHash, string accountNameHash)
            {
                this.DomainNameHashValue = domainNameHash;
                this.AccountNameHashValue = accountNameHash;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DesktopRuleAccountHashes, string>>(new PrintfFormat<FSharpFunc<DesktopRuleAccountHashes, string>, Unit, string, string, DesktopRuleAccountHashes>("%+A")).Invoke(this);


            /// <summary>
            /// Orders by domain hash using ordinal comparison, then by account hash. Example:
            /// ("a","z") against ("b","a") is negative from the domain alone. A null argument sorts
            /// first.
            /// </summary>
            public int CompareTo(DesktopRuleAccountHashes obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        num = string.CompareOrdinal(this.DomainNameHashValue, obj.DomainNameHashValue);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return string.CompareOrdinal(this.AccountNameHashValue, obj.AccountNameHashValue);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((DesktopRuleAccountHashes)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo. The supplied comparer is not used, because
            /// both fields are compared ordinally.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                DesktopRuleAccountHashes desktopRuleAccountHashes = (DesktopRuleAccountHashes)obj;
                if (this != null)
                {
                    if ((DesktopRuleAccountHashes)obj != null)
                    {
                        int num;
                        num = string.CompareOrdinal(this.DomainNameHashValue, desktopRuleAccountHashes.DomainNameHashValue);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return string.CompareOrdinal(this.AccountNameHashValue, desktopRuleAccountHashes.AccountNameHashValue);
                    }
                    return 1;
                }
                if ((DesktopRuleAccountHashes)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Hashes the account first, then the domain. Starting from num = 0, the first step
            /// gives the constant plus the account hash. The second step adds the domain hash plus
            /// (num &lt;&lt; 6) + (num &gt;&gt; 2). A null field contributes 0, and comp is not
            /// consulted.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    string text = this.AccountNameHashValue;
                    int num2;
                    if (text != null)
                    {
                        num2 = text.GetHashCode();
                    }
                    else
                    {
                        num2 = 0;
                    }
                    num = -1640531527 + (num2 + ((num << 6) + (num >> 2)));
                    text = this.DomainNameHashValue;
                    int num3;
                    if (text != null)
                    {
                        num3 = text.GetHashCode();
                    }
                    else
                    {
                        num3 = 0;
                    }
                    num = -1640531527 + (num3 + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // The parameterless hash goes through the same structural hash, so it stays
                // consistent with the Equals overloads.
                return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two pairs are equal when both fields are equal under ordinal string.Equals. The
            /// comparer argument is ignored, and a null or foreign obj gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    DesktopRuleAccountHashes desktopRuleAccountHashes = obj as DesktopRuleAccountHashes;
                    if (desktopRuleAccountHashes != null)
                    {
                        if (string.Equals(this.DomainNameHashValue, desktopRuleAccountHashes.DomainNameHashValue))
                        {
                            return string.Equals(this.AccountNameHashValue, desktopRuleAccountHashes.AccountNameHashValue);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Typed equality uses the same field-by-field ordinal rule as the structural overload.
            /// </summary>
            public bool Equals(DesktopRuleAccountHashes obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(this.DomainNameHashValue, obj.DomainNameHashValue))
                        {
                            return string.Equals(this.AccountNameHashValue, obj.AccountNameHashValue);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Returns false for null or any other type; otherwise it uses the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                DesktopRuleAccountHashes desktopRuleAccountHashes = obj as DesktopRuleAccountHashes;
                if (desktopRuleAccountHashes != null)
                {
                    return this.Equals(desktopRuleAccountHashes);
                }
                return false;
            }
        }

        /// <summary>
        /// A machine-or-domain hash and server GUID hash pair. It has the same equality, ordering
        /// and hashing scheme as DesktopRuleAccountHashes.
        /// </summary>
        [Serializable]
        internal sealed class ServerRuleAccountHashes : IEquatable<ServerRuleAccountHashes>, System.Collections.IStructuralEquatable, IComparable<ServerRuleAccountHashes>, IComparable, System.Collections.IStructuralComparable
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string MachineOrDomainNameHashValue;

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string ServerGuidHashValue;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal string MachineOrDomainNameHash => this.MachineOrDomainNameHashValue;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal string ServerGuidHash => this.ServerGuidHashValue;


            /// <summary>
            /// Stores both hashes as given. ServerRuleBase.Deserialize passes ruleItems[1] as the
            /// machine-or-domain hash and ruleItems[2] as the GUID hash.
            /// </summary>
            internal ServerRuleAccountHashes(string machineOrDomainNameHash, string serverGuidHash)
            {
                this.MachineOrDomainNameHashValue = machineOrDomainNameHash;
                this.ServerGuidHashValue = serverGuidHash;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ServerRuleAccountHashes, string>>(new PrintfFormat<FSharpFunc<ServerRuleAccountHashes, string>, Unit, string, string, ServerRuleAccountHashes>("%+A")).Invoke(this);


            /// <summary>
            /// Orders by machine-or-domain hash using ordinal comparison, then by GUID hash. A null
            /// argument sorts first.
            /// </summary>
            public int CompareTo(ServerRuleAccountHashes obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num;
                        num = string.CompareOrdinal(this.MachineOrDomainNameHashValue, obj.MachineOrDomainNameHashValue);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return string.CompareOrdinal(this.ServerGuidHashValue, obj.ServerGuidHashValue);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((ServerRuleAccountHashes)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo; the comparer argument is not used.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                ServerRuleAccountHashes serverRuleAccountHashes = (ServerRuleAccountHashes)obj;
                if (this != null)
                {
                    if ((ServerRuleAccountHashes)obj != null)
                    {
                        int num;
                        num = string.CompareOrdinal(this.MachineOrDomainNameHashValue, serverRuleAccountHashes.MachineOrDomainNameHashValue);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return string.CompareOrdinal(this.ServerGuidHashValue, serverRuleAccountHashes.ServerGuidHashValue);
                    }
                    return 1;
                }
                if ((ServerRuleAccountHashes)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Mixes the GUID hash first, then the machine-or-domain hash, with the same combining
            /// step as the desktop pair. A null field contributes 0.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    string text = this.ServerGuidHashValue;
                    int num2;
                    if (text != null)
                    {
                        num2 = text.GetHashCode();
                    }
                    else
                    {
                        num2 = 0;
                    }
                    num = -1640531527 + (num2 + ((num << 6) + (num >> 2)));
                    text = this.MachineOrDomainNameHashValue;
                    int num3;
                    if (text != null)
                    {
                        num3 = text.GetHashCode();
                    }
                    else
                    {
                        num3 = 0;
                    }
                    num = -1640531527 + (num3 + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return ((System.Collections.IStructuralEquatable)this).GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two pairs are equal when both fields are equal under ordinal string.Equals. The
            /// comparer is ignored, and a null or foreign obj gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    ServerRuleAccountHashes serverRuleAccountHashes = obj as ServerRuleAccountHashes;
                    if (serverRuleAccountHashes != null)
                    {
                        if (string.Equals(this.MachineOrDomainNameHashValue, serverRuleAccountHashes.MachineOrDomainNameHashValue))
                        {
                            return string.Equals(this.ServerGuidHashValue, serverRuleAccountHashes.ServerGuidHashValue);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(ServerRuleAccountHashes obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (string.Equals(this.MachineOrDomainNameHashValue, obj.MachineOrDomainNameHashValue))
                        {
                            return string.Equals(this.ServerGuidHashValue, obj.ServerGuidHashValue);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Returns false for null or any other type; otherwise it defers to the typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ServerRuleAccountHashes serverRuleAccountHashes = obj as ServerRuleAccountHashes;
                if (serverRuleAccountHashes != null)
                {
                    return this.Equals(serverRuleAccountHashes);
                }
                return false;
            }
        }

    }
}
