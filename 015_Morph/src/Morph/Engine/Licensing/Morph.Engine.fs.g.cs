namespace Morph.Engine.Licensing {
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    internal static partial class LicenseRules {
        internal static global::Morph.Engine.Licensing.LicenseRules.ServerEnterpriseRule NewServerEnterpriseRule(
          global::Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes a, global::System.DateTime b) => new global::Morph.Engine.Licensing.LicenseRules.ServerEnterpriseRule(
                                                                                                                    a, b);
        internal static global::Morph.Engine.Licensing.LicenseRules.ServerForTeamsRule NewServerForTeamsRule(
          global::Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes a, global::System.DateTime b) =>
          new global::Morph.Engine.Licensing.LicenseRules.ServerForTeamsRule(a, b);
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping((global::Microsoft.FSharp.Core.SourceConstructFlags)
         ((int)global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation | (int)global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType))]
        internal sealed class DesktopRuleAccountHashes :
            global::System.Collections.IStructuralEquatable,
            global::System.IComparable,
            global::System.Collections.IStructuralComparable,
            global::System.IEquatable<global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes>,
            global::System.IComparable<global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string domainHash;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string licenseKeyHash;

            internal DesktopRuleAccountHashes(string domainHash, string licenseKeyHash) {
                this.domainHash = domainHash;
                this.licenseKeyHash = licenseKeyHash;
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            internal string DomainHash => domainHash;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            internal string LicenseKeyHash => licenseKeyHash;

            public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(
              new global::Microsoft.FSharp.Core.PrintfFormat<
                global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes, string>,
                global::Microsoft.FSharp.Core.Unit, string, string,
                global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes>(hk.bws(-1584894672))).Invoke(this);

            public int CompareTo(LicenseRules.DesktopRuleAccountHashes a) {
                if (this != null) {
                    if (a == null) return 1;
                    var result = string.CompareOrdinal(domainHash, a.domainHash);
                    if (result < 0) return result;
                    if (result > 0) return result;
                    return string.CompareOrdinal(licenseKeyHash, a.licenseKeyHash);
                }
                return a != null ? -1 : 0;
            }

            public int CompareTo(object a) =>
              this.CompareTo((global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes) a);

            public int CompareTo(object a, global::System.Collections.IComparer b) {
                var other = (global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes) a;
                if (this != null) {
                    if (other == null) return 1;
                    var result = string.CompareOrdinal(domainHash, other.domainHash);
                    if (result < 0) return result;
                    if (result > 0) return result;
                    return string.CompareOrdinal(licenseKeyHash, other.licenseKeyHash);
                }
                return other != null ? -1 : 0;
            }

            public int GetHashCode(global::System.Collections.IEqualityComparer a) {
                if (this == null) return 0;
                var num1 = 0;
                var num2 = -1640531527 + ((licenseKeyHash != null
                  ? licenseKeyHash.GetHashCode()
                  : 0) +
                 ((num1 << 6) + (num1 >> 2)));
                var num3 = -1640531527 + ((domainHash != null
                             ? domainHash.GetHashCode()
                             : 0) +
                            ((num2 << 6) + (num2 >> 2)));
                return num3;
            }

            public override sealed int GetHashCode() =>
              this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object a, global::System.Collections.IEqualityComparer b) {
                if (this == null) return a == null;
                var desktopRuleAccountHash = a as DesktopRuleAccountHashes;
                return desktopRuleAccountHash != null
                  ? string.Equals(domainHash, desktopRuleAccountHash.domainHash)
                      ? string.Equals(licenseKeyHash, desktopRuleAccountHash.licenseKeyHash)
                      : false
                  : false;
            }

            internal string ToSignature() => domainHash + hk.bws(-1584908001) + licenseKeyHash;
            public bool Equals(LicenseRules.DesktopRuleAccountHashes a) {
                if (this != null) return a != null
                         ? string.Equals(domainHash,
                                 a.domainHash)
                             ? string.Equals(licenseKeyHash,
                                 a.licenseKeyHash)
                             : false
                         : false;
                return a == null;
            }

            public override sealed bool Equals(object a) => a is DesktopRuleAccountHashes a1 && this.Equals(a1);
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal sealed partial class DynamicLicenseRule : ServerRuleBase {
            internal global::Morph.Engine.Licensing.Types.LicensePack licensePack;

            internal Types.LicensePack GetLicensePack() => licensePack;
            internal static LicenseRules.DynamicLicenseRule Parse(string[] a) {
                var common = LicenseRules.ServerRuleBase.ParseCommon(a);
                var expirationDate = common.Item2;
                var accountHashes = common.Item1;
                var str1 = a[4];
                var parsed = 0;
                int num1;
                if (int.TryParse(a[5], out parsed))
                    num1 = parsed;
                else
                    throw new global::System.Exception(hk.bws(-1584907659));
                var dynamicLicenseType = (global::Morph.Engine.Licensing.Types.DynamicLicenseType) num1;
                var result2 = 0;
                int num2;
                if (int.TryParse(a[6], out result2))
                    num2 = result2;
                else
                    throw new global::System.Exception(hk.bws(-1584907712));
                parsed = num2;
                var licensePack = new Morph.Engine.Licensing.Types.LicensePack(str1, dynamicLicenseType, expirationDate, parsed);
                return new LicenseRules.DynamicLicenseRule(accountHashes, expirationDate, licensePack);
            }
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal sealed partial class PlusRule : global::Morph.Engine.Licensing.LicenseRules.Rule {
            internal global::System.Version version;
            internal global::Morph.Engine.Licensing.Types.Features features;
            internal global::Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes accountHashes;

            internal LicenseRules.DesktopRuleAccountHashes GetAccountHashes() => accountHashes;

            public override string Signature {
                get {
                    var accountHashes = this.accountHashes;
                    return accountHashes.domainHash + hk.bws(-1584908001) + accountHashes.licenseKeyHash;
                }
            }

            internal global::System.Version GetVersion() {
                if ((object)version != null)
                    return version;
                throw new global::System.ArgumentNullException(hk.bws(-1584907381));
            }

            internal Types.Features GetFeatures() => features;
            internal bool IsLicenseKeyEmpty() => string.Equals(accountHashes.licenseKeyHash, string.Empty);
            internal bool MatchesAccount(PrivateTypes.DesktopAccountHashes a) {
                var num = string.Equals(accountHashes.licenseKeyHash, a.licenseKeySha256) ? true : string.Equals(accountHashes.licenseKeyHash,
                            a.licenseKeySha512)
                    ? true
                    : false;
                var flag = string.Equals(accountHashes.licenseKeyHash,
                    string.Empty);
                return !flag ? num : true;
            }

            internal bool HasEmptyLicenseKey() => string.Equals(accountHashes.licenseKeyHash, string.Empty);
            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal a) =>
              !(a is PrivateTypes.EnvironmentInfoInternal.Server) && this.MatchesAccount(
                ((PrivateTypes.EnvironmentInfoInternal.Desktop) a).item1);
            internal bool IsVersionAllowed(global::System.Version a) {
                if (a.Major < this.GetVersion().Major)
                    return true;
                return a.Major == this.GetVersion().Major && a.Minor <= this.GetVersion().Minor;
            }

            public override global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError> Validate(
              PrivateTypes.EnvironmentInfoInternal a) {
                if (a is PrivateTypes.EnvironmentInfoInternal.Desktop environmentInfoInternal) {
                    var version = environmentInfoInternal.item2;
                    var desktopAccountHashes = environmentInfoInternal.item1;
                    return !this.MatchesAccount(desktopAccountHashes) ? global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(
                      LicenseRules.RuleValidationError.AccountMissing) : !this.IsVersionAllowed(version)
                        ? global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(
                          LicenseRules.RuleValidationError.NewInvalidVersion(this.GetVersion()))
                        : null;
                }
                return global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(LicenseRules.RuleValidationError.AccountMissing);
            }

            internal static LicenseRules.PlusRule Parse(string[] a) {
                var accountHash = new Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes(a[1], a[2]);
                var version = new global::System.Version(a[3]);
                var str = a.Length > 4 ? a[4] : string.Empty;
                var result = 0;
                int num;
                if (int.TryParse(str, global::System.Globalization.NumberStyles.HexNumber, global::System.Globalization.NumberFormatInfo.CurrentInfo, out result))
                    num = result;
                else
                    num = 0;
                var feature = (Types.Features) num;
                return new LicenseRules.PlusRule(accountHash, version, feature);
            }
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal sealed partial class ProfessionalRule : LicenseRules.Rule {
            internal global::System.DateTime expirationDate;
            internal LicenseRules.DesktopRuleAccountHashes accountHashes;

            internal LicenseRules.DesktopRuleAccountHashes GetAccountHashes() => this.accountHashes;

            public override string Signature {
                get {
                    var accountHashes = this.accountHashes;
                    return accountHashes.domainHash + hk.bws(-1584908001) + accountHashes.licenseKeyHash;
                }
            }

            internal global::System.DateTime GetExpirationDate() => this.expirationDate;
            internal bool IsDomainEmpty() => string.Equals(accountHashes.domainHash, string.Empty);
            internal bool IsLicenseKeyEmpty() => string.Equals(accountHashes.licenseKeyHash, string.Empty);
            internal bool HasEmptyLicenseKey() => string.Equals(accountHashes.licenseKeyHash, string.Empty);
            internal bool MatchesAccount(PrivateTypes.DesktopAccountHashes a) {
                bool a1;
                if (string.Equals(accountHashes.licenseKeyHash, a.licenseKeySha256)) a1 = true;
                else
                    a1 = string.Equals(accountHashes.licenseKeyHash,
                             a.licenseKeySha512);
                var flag1 = a1;
                bool a2;
                if (string.Equals(accountHashes.domainHash, a.domainSha256)) a2 = true;
                else
                    a2 = string.Equals(accountHashes.domainHash,
                                a.domainSha512);
                var flag2 = a2;
                bool flag;
                if (string.Equals(accountHashes.domainHash, string.Empty) &&
                    string.Equals(accountHashes.licenseKeyHash,
                      string.Empty))
                    flag = true;
                else if (flag2)
                    flag = string.Equals(accountHashes.licenseKeyHash,
                      string.Empty);
                else
                    flag = false;
                if (flag) return true;
                return string.Equals(accountHashes.domainHash,
                              string.Empty) &&
                            flag1 || flag2 && flag1;
            }

            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal a) => !(a is PrivateTypes.EnvironmentInfoInternal.Server) &&
                                                                              this.MatchesAccount(
                                                                                ((PrivateTypes.EnvironmentInfoInternal.Desktop) a).item1);

            internal bool IsExpired() {
                var expirationDate = this.expirationDate;
                var now = global::System.DateTime.Now;
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(expirationDate, now.Date);
            }

            public override global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError> Validate(
              PrivateTypes.EnvironmentInfoInternal a) {
                if (a is PrivateTypes.EnvironmentInfoInternal.Desktop environmentInfoInternal) {
                    var desktopAccountHashes = environmentInfoInternal.item1;
                    if (!this.MatchesAccount(desktopAccountHashes))
                        return global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(
                          LicenseRules.RuleValidationError.AccountMissing);
                    var expirationDate = this.expirationDate;
                    var now = global::System.DateTime.Now;
                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(expirationDate, now.Date)
                      ? global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(LicenseRules.RuleValidationError.Expired)
                      : null;
                }
                return global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(LicenseRules.RuleValidationError.AccountMissing);
            }

            internal static LicenseRules.ProfessionalRule Parse(string[] a) {
                var accountHash = new Morph.Engine.Licensing.LicenseRules.DesktopRuleAccountHashes(a[1], a[2]);
                global::System.DateTime result;
                var expirationDate =
                  !global::System.DateTime.TryParseExact(a[3], hk.bws(-1584890586),
                    global::System.Globalization.CultureInfo.InvariantCulture,
                    global::System.Globalization.DateTimeStyles.None, out result)
                    ? global::System.DateTime.Now.AddDays(-1.0)
                    : result;
                return new LicenseRules.ProfessionalRule(accountHash, expirationDate);
            }
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.AbstractClass]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal abstract class Rule {
            public abstract string Signature { get; }

            public abstract bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal p0);
            public abstract global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>
              Validate(PrivateTypes.EnvironmentInfoInternal p0);
            internal bool IsValid(PrivateTypes.EnvironmentInfoInternal a) => global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare
                                                           .GenericEqualityIntrinsic(this.Validate(a), null);
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping((global::Microsoft.FSharp.Core.SourceConstructFlags)
         ((int)global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation | (int)global::Microsoft.FSharp.Core.SourceConstructFlags.SumType))]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto,
          CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class RuleValidationError :
            global::System.Collections.IStructuralEquatable,
            global::System.IComparable,
            global::System.Collections.IStructuralComparable,
            global::System.IEquatable<Morph.Engine.Licensing.LicenseRules.RuleValidationError>,
            global::System.IComparable<Morph.Engine.Licensing.LicenseRules.RuleValidationError> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly LicenseRules.RuleValidationError accountMissing =
              new LicenseRules.RuleValidationError._AccountMissing();
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly LicenseRules.RuleValidationError expired = new LicenseRules.RuleValidationError._Expired();

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RuleValidationError() {
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static LicenseRules.RuleValidationError AccountMissing {
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
                get => accountMissing;
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal bool IsAccountMissing {
                [global::System.Diagnostics.DebuggerNonUserCode] get =>
                  (object) this is _AccountMissing;
            }

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal static LicenseRules.RuleValidationError Expired {
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
                get => expired;
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal bool IsExpired {
                [global::System.Diagnostics.DebuggerNonUserCode] get =>
                  (object) this is _Expired;
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
            internal static LicenseRules.RuleValidationError NewInvalidVersion(global::System.Version a) => new InvalidVersion(
                                                                                               a);

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal bool IsInvalidVersion {
                [global::System.Diagnostics.DebuggerNonUserCode] get =>
                  (object) this is InvalidVersion;
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int Tag {
                [global::System.Diagnostics.DebuggerNonUserCode] get =>
                  !((object) this is InvalidVersion) ? ((object) this is _Expired ? 1 : 0) : 2;
            }

            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Runtime.CompilerServices.SpecialName]
            internal object __DebugDisplay() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(
              new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<LicenseRules.RuleValidationError,
                  string>, global::Microsoft.FSharp.Core.Unit, string, string, string>(hk.bws(-1584894657))).Invoke(this);

            public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(
              new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<LicenseRules.RuleValidationError,
                  string>, global::Microsoft.FSharp.Core.Unit, string, string, LicenseRules.RuleValidationError>(hk.bws(-1584894672))).Invoke(this);

            public int CompareTo(LicenseRules.RuleValidationError a) {
                if (this != null) return a == null
                         ? 1
                         : (this.Tag == a.Tag
                              ? (this is LicenseRules.RuleValidationError._AccountMissing
                                  ? 0
                                  : this is LicenseRules.RuleValidationError._Expired
                                      ? 0
                                      : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(
                                      global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, ((LicenseRules.RuleValidationError.InvalidVersion)
                                        this).item,
                                      ((LicenseRules.RuleValidationError.InvalidVersion)
                                        a).item))
                              : this.Tag - a.Tag);
                return a != null ? -1 : 0;
            }

            public int CompareTo(object a) => this.CompareTo((LicenseRules.RuleValidationError)
                                               a);

            public int CompareTo(object a, global::System.Collections.IComparer b) {
                var ruleValidationError = (LicenseRules.RuleValidationError) a;
                if (this != null) return ruleValidationError != null
                         ? (this.Tag == ruleValidationError.Tag
                              ? (this is LicenseRules.RuleValidationError._AccountMissing
                                  ? 0
                                  : this is LicenseRules.RuleValidationError._Expired
                                      ? 0
                                      : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(b,
                                      ((LicenseRules.RuleValidationError.InvalidVersion)
                                        this).item,
                                      ((LicenseRules.RuleValidationError.InvalidVersion)
                                        ruleValidationError).item))
                              : this.Tag - ruleValidationError.Tag)
                         : 1;
                return ruleValidationError != null ? -1 : 0;
            }

            public int GetHashCode(global::System.Collections.IEqualityComparer a) {
                if (this == null) return 0;
                var hash = 0;
                if (!(this is LicenseRules.RuleValidationError.InvalidVersion invalidVersion))
                    return this.Tag;
                hash = 2;
                hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(a,
                            invalidVersion.item) +
                           ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override sealed int GetHashCode() =>
              this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object a, global::System.Collections.IEqualityComparer b) {
                if (this == null) return a == null;
                switch (a) {
                    case LicenseRules.RuleValidationError ruleValidationError: return this.Tag == ruleValidationError.Tag
                                 ? (this is LicenseRules.RuleValidationError._AccountMissing
                                     ? true
                                     : this is LicenseRules.RuleValidationError._Expired
                                         ? true
                                         : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(b,
                                         ((LicenseRules.RuleValidationError.InvalidVersion)
                                           this).item,
                                         ((LicenseRules.RuleValidationError.InvalidVersion)
                                           ruleValidationError).item))
                                 : false;
                    default: return false;
                }
            }

            internal Types.ValidationError ToValidationError() => this is LicenseRules.RuleValidationError._Expired
                                      ? Morph.Engine.Licensing.Types.ValidationError.Expired
                                      : this is LicenseRules.RuleValidationError.InvalidVersion
                                          ? Morph.Engine.Licensing.Types.ValidationError.NewInvalidVersion(
                                            ((LicenseRules.RuleValidationError.InvalidVersion) this).item)
                                          : Morph.Engine.Licensing.Types.ValidationError
                                            .AccountMissing;

            public bool Equals(LicenseRules.RuleValidationError a) {
                if (this != null) return a != null
                         ? (this.Tag == a.Tag
                              ? (this is LicenseRules.RuleValidationError._AccountMissing
                                  ? true
                                  : this is LicenseRules.RuleValidationError._Expired
                                      ? true
                                      : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(
                                      ((LicenseRules.RuleValidationError.InvalidVersion)this).item,
                                      ((LicenseRules.RuleValidationError.InvalidVersion)a).item))
                              : false)
                         : false;
                return a == null;
            }

            public override sealed bool Equals(object a) => a is Morph.Engine.Licensing.LicenseRules.RuleValidationError a1 && this.Equals(a1);

            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class InvalidVersionDebugView {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal LicenseRules.RuleValidationError.InvalidVersion item;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public InvalidVersionDebugView(LicenseRules.RuleValidationError.InvalidVersion a) {
                    this.item = a;
                }
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class AccountMissingDebugView {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal LicenseRules.RuleValidationError._AccountMissing item;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public AccountMissingDebugView(LicenseRules.RuleValidationError._AccountMissing a) {
                    this.item = a;
                }
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class ExpiredDebugView {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal LicenseRules.RuleValidationError._Expired item;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public ExpiredDebugView(LicenseRules.RuleValidationError._Expired a) {
                    this.item = a;
                }
            }

            [global::System.Serializable]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Licensing.LicenseRules.RuleValidationError.InvalidVersionDebugView))]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class InvalidVersion : Morph.Engine.Licensing.LicenseRules.RuleValidationError {
                [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly global::System.Version item;

                [global::System.Diagnostics.DebuggerNonUserCode]
                internal InvalidVersion(global::System.Version a) {
                    this.item = a;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal global::System.Version
                  Item { [global::System.Diagnostics.DebuggerNonUserCode] get => this.item; }
            }

            [global::System.Serializable]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Licensing.LicenseRules.RuleValidationError.AccountMissingDebugView))]
            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class _AccountMissing : Morph.Engine.Licensing.LicenseRules.RuleValidationError {
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal _AccountMissing() {
                }
            }

            [global::System.Serializable]
            [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.Licensing.LicenseRules.RuleValidationError.ExpiredDebugView))]
            [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [global::System.Runtime.CompilerServices.SpecialName]
            internal sealed class _Expired : Morph.Engine.Licensing.LicenseRules.RuleValidationError {
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal _Expired() {
                }
            }
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal sealed partial class ServerEnterpriseRule : ServerRuleBase {
            internal static global::Microsoft.FSharp.Core.FSharpFunc<string[],
                Morph.Engine.Licensing.LicenseRules.ServerEnterpriseRule> Parser() => new global::Morph.Engine.Licensing.LicenseRules.ServerEnterpriseRuleParser();
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal sealed partial class ServerForTeamsRule : global::Morph.Engine.Licensing.LicenseRules.ServerRuleBase {
            internal static global::Microsoft.FSharp.Core.FSharpFunc<string[],
                Morph.Engine.Licensing.LicenseRules.ServerForTeamsRule> Parser() => new global::Morph.Engine.Licensing.LicenseRules.ServerForTeamsRuleParser();
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping((global::Microsoft.FSharp.Core.SourceConstructFlags)
         ((int)global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation | (int)global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType))]
        internal sealed class ServerRuleAccountHashes :
            global::System.Collections.IStructuralEquatable,
            global::System.IComparable,
            global::System.Collections.IStructuralComparable,
            global::System.IEquatable<Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes>,
            global::System.IComparable<Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes> {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string machineNameHash;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly string licenseKeyHash;

            internal ServerRuleAccountHashes(string machineNameHash, string licenseKeyHash) {
                this.machineNameHash = machineNameHash;
                this.licenseKeyHash = licenseKeyHash;
            }

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            internal string MachineNameHash => machineNameHash;

            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            internal string LicenseKeyHash => licenseKeyHash;

            public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(
              new global::Microsoft.FSharp.Core.PrintfFormat<
                global::Microsoft.FSharp.Core.FSharpFunc<LicenseRules.ServerRuleAccountHashes, string>,
                global::Microsoft.FSharp.Core.Unit, string, string,
                LicenseRules.ServerRuleAccountHashes>(hk.bws(-1584894672))).Invoke(this);

            public int CompareTo(Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes a) {
                if (this != null) {
                    if (a == null) return 1;
                    var result = string.CompareOrdinal(machineNameHash, a.machineNameHash);
                    if (result < 0) return result;
                    if (result > 0) return result;
                    return string.CompareOrdinal(licenseKeyHash, a.licenseKeyHash);
                }
                return a != null ? -1 : 0;
            }

            public int CompareTo(object a) =>
              this.CompareTo((global::Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes) a);

            public int CompareTo(object a, global::System.Collections.IComparer b) {
                var other = (global::Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes) a;
                if (this != null) {
                    if (other == null) return 1;
                    var result = string.CompareOrdinal(machineNameHash, other.machineNameHash);
                    if (result < 0) return result;
                    if (result > 0) return result;
                    return string.CompareOrdinal(licenseKeyHash, other.licenseKeyHash);
                }
                return other != null ? -1 : 0;
            }

            public int GetHashCode(global::System.Collections.IEqualityComparer a) {
                if (this == null) return 0;
                var num1 = 0;
                var num2 = -1640531527 + ((licenseKeyHash != null
                  ? licenseKeyHash.GetHashCode()
                  : 0) +
                 ((num1 << 6) + (num1 >> 2)));
                var num3 = -1640531527 + ((machineNameHash != null
                             ? machineNameHash.GetHashCode()
                             : 0) +
                            ((num2 << 6) + (num2 >> 2)));
                return num3;
            }

            public override sealed int GetHashCode() =>
              this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object a, global::System.Collections.IEqualityComparer b) {
                if (this == null) return a == null;
                var serverRuleAccountHash = a as ServerRuleAccountHashes;
                return serverRuleAccountHash != null
                  ? string.Equals(machineNameHash, serverRuleAccountHash.machineNameHash)
                      ? string.Equals(licenseKeyHash, serverRuleAccountHash.licenseKeyHash)
                      : false
                  : false;
            }

            internal string ToSignature() => machineNameHash + hk.bws(-1584908001) + licenseKeyHash;
            public bool Equals(Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes a) {
                if (this != null) return a != null
                         ? string.Equals(machineNameHash,
                                 a.machineNameHash)
                             ? string.Equals(licenseKeyHash,
                                 a.licenseKeyHash)
                             : false
                         : false;
                return a == null;
            }

            public override sealed bool Equals(object a) => a is ServerRuleAccountHashes a1 && this.Equals(a1);
        }

        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.AbstractClass]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        internal abstract class ServerRuleBase : global::Morph.Engine.Licensing.LicenseRules.Rule {
            internal global::System.DateTime expirationDate;
            internal Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes accountHashes;

            internal LicenseRules.ServerRuleAccountHashes GetAccountHashes() => this.accountHashes;

            public override string Signature {
                get {
                    var accountHashes = this.accountHashes;
                    return accountHashes.machineNameHash + hk.bws(-1584908001) + accountHashes.licenseKeyHash;
                }
            }

            internal global::System.DateTime GetExpirationDate() => this.expirationDate;
            internal bool IsMachineNameEmpty() => string.Equals(accountHashes.machineNameHash, string.Empty);
            internal bool IsLicenseKeyEmpty() => string.Equals(accountHashes.licenseKeyHash, string.Empty);
            internal bool MatchesAccount(PrivateTypes.ServerAccountHashes a) {
                var machineMatches = string.Equals(accountHashes.machineNameHash, a.machineNameHash)
                  ? true
                  : string.Equals(accountHashes.machineNameHash, a.machineNameHashPlusDomain);
                var keyMatches = string.Equals(accountHashes.licenseKeyHash, a.licenseKeyHash);
                bool flag;
                if (string.Equals(accountHashes.machineNameHash, string.Empty) &&
                    string.Equals(accountHashes.licenseKeyHash, string.Empty))
                    flag = true;
                else if (machineMatches)
                    flag = string.Equals(accountHashes.licenseKeyHash, string.Empty);
                else
                    flag = false;
                if (flag) return true;
                return string.Equals(accountHashes.machineNameHash, string.Empty) &&
                       keyMatches || machineMatches && keyMatches;
            }

            public override bool IsAccountMatches(PrivateTypes.EnvironmentInfoInternal a) => !(a is PrivateTypes.EnvironmentInfoInternal.Desktop) &&
                                                                              this.MatchesAccount(
                                                                                ((PrivateTypes.EnvironmentInfoInternal.Server)
                                                                                  a).item);

            internal bool IsExpired() {
                var expirationDate = this.expirationDate;
                var now = global::System.DateTime.Now;
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(expirationDate, now.Date);
            }

            public override global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError> Validate(
              PrivateTypes.EnvironmentInfoInternal a) {
                if (!(a is PrivateTypes.EnvironmentInfoInternal.Server server)) return global::Microsoft.FSharp.Core.FSharpOption<Morph.Engine.Licensing.LicenseRules.RuleValidationError>.Some(
                      LicenseRules.RuleValidationError.AccountMissing);
                if (!this.MatchesAccount(server.item))
                    return global::Microsoft.FSharp.Core.FSharpOption<LicenseRules.RuleValidationError>.Some(
                      LicenseRules.RuleValidationError.AccountMissing);
                var expirationDate = this.expirationDate;
                var now = global::System.DateTime.Now;
                return !global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic(expirationDate, now.Date)
                            ? null
                            : global::Microsoft.FSharp.Core.FSharpOption<Morph.Engine.Licensing.LicenseRules.RuleValidationError>.Some(LicenseRules.RuleValidationError.Expired);
            }

            internal static global::System.Tuple<Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes, global::System.DateTime>
              ParseCommon(string[] a) {
                var serverRuleAccountHash = new Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes(a[1], a[2]);
                global::System.DateTime result;
                var expirationDate =
                  !global::System.DateTime.TryParseExact(a[3], hk.bws(-1584890586),
                    global::System.Globalization.CultureInfo.InvariantCulture,
                    global::System.Globalization.DateTimeStyles.None, out result)
                    ? global::System.DateTime.Now.AddDays(-1.0)
                    : result;
                return new global::System.Tuple<Morph.Engine.Licensing.LicenseRules.ServerRuleAccountHashes, global::System.DateTime>(
                  serverRuleAccountHash, expirationDate);
            }
        }

        [global::System.Serializable]
        internal sealed class
            ServerEnterpriseRuleParser : global::Microsoft.FSharp.Core.FSharpFunc<string[], Morph.Engine.Licensing.LicenseRules.ServerEnterpriseRule> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ServerEnterpriseRuleParser() {
            }

            public override Morph.Engine.Licensing.LicenseRules.ServerEnterpriseRule Invoke(string[] a) {
                var common = global::Morph.Engine.Licensing.LicenseRules.ServerRuleBase.ParseCommon(a);
                return LicenseRules.NewServerEnterpriseRule(common.Item1, common.Item2);
            }
        }

        [global::System.Serializable]
        internal sealed class
            ServerForTeamsRuleParser : global::Microsoft.FSharp.Core.FSharpFunc<string[], Morph.Engine.Licensing.LicenseRules.ServerForTeamsRule> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ServerForTeamsRuleParser() {
            }

            public override Morph.Engine.Licensing.LicenseRules.ServerForTeamsRule Invoke(string[] a) {
                var common = global::Morph.Engine.Licensing.LicenseRules.ServerRuleBase.ParseCommon(a);
                return LicenseRules.NewServerForTeamsRule(common.Item1, common.Item2);
            }
        }
    }
}
