/*
 * Parses license signature strings into an account-hash and domain-hash pair, and checks a
 * signature against an account and domain, both by delegating to LicenseKeys2. SignatureHashes is
 * an immutable record of the two hash strings. Its equality, ordering and hashing are structural,
 * using the account hash first and then the domain hash, so two instances with the same strings
 * are interchangeable as keys or in sorted collections.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Signature {
    /// <summary>
    /// Returns either the parsed hash pair or an error string, leaving the caller to choose how to
    /// handle a malformed signature.
    /// </summary>
    public static FSharpResult<SignatureHashes, string> Parse(string signature) => LicenseKeys2.ParseSignatureHashes(signature);
    [CompilationArgumentCounts(new[] { 1, 1, 1 })]
    public static bool Validate(string account, string domain, string signature) => LicenseKeys2.VerifySignature(account, domain, signature);
  }

  [System.Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  [Microsoft.FSharp.Core.RequireQualifiedAccess]
  public sealed class SignatureHashes : IEquatable<SignatureHashes>, System.Collections.IStructuralEquatable, IComparable<SignatureHashes>, IComparable, System.Collections.IStructuralComparable {
    /// <summary>
    /// Both fields are set only in the constructor and exposed through read-only properties, so an
    /// instance never changes after creation.
    /// </summary>
    internal string accountHash;
    internal string domainHash;
    public SignatureHashes(string accountNameHash, string domainNameHash) : base() {
      this.accountHash = accountNameHash; this.domainHash = domainNameHash;
}

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string AccountNameHash {
      [System.Diagnostics.DebuggerNonUserCode]
      get => accountHash;
}
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public string DomainNameHash {
      [System.Diagnostics.DebuggerNonUserCode]
      get => domainHash;
}
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SignatureHashes, string>>(new PrintfFormat<FSharpFunc<SignatureHashes, string>, Unit, string, string, SignatureHashes>(StringLookup.LookupString(-1667707898))).Invoke(this);
    /// <summary>
    /// Ordering is ordinal, by account hash first; the domain hash only breaks ties.
    /// </summary>
    public int CompareTo(SignatureHashes obj) {
      if (obj != null) {
        int num1 = string.CompareOrdinal(accountHash, obj.accountHash);
        if (num1 != 0) {
          return num1;
}
        return string.CompareOrdinal(domainHash, obj.domainHash);
}
      else
  {
        // A null argument sorts below any instance, so this returns 1.
        return 1;
}
}
    /// <summary>
    /// A null argument casts to null and gets 1, while an object of another type makes the cast
    /// throw InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((SignatureHashes) obj);
    /// <summary>
    /// Compares exactly like the typed overload and does not use the comparer argument.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp) {
      var obj2 = (SignatureHashes) obj;
      if (obj2 != null) {
        int num1 = string.CompareOrdinal(accountHash, obj2.accountHash);
        if (num1 != 0) {
          return num1;
}
        return string.CompareOrdinal(domainHash, obj2.domainHash);
}
      else
  {
        return 1;
}
}
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      int num = 0;
      // Combines the two hashes with shift-and-add steps under unchecked arithmetic, starting from
      // num = 0, so num1 is -1640531527 plus the domain hash. A null string contributes 0, so a
      // null domain hash gives num1 = -1640531527.
      int num1 = -1640531527 + ((domainHash?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
      int num2 = -1640531527 + ((accountHash?.GetHashCode() ?? 0) + ((num1 << 6) + (num1 >> 2)));
      return num2;
}
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    public bool Equals(SignatureHashes obj, System.Collections.IEqualityComparer comp) {
      if (obj != null) {
        // string.Equals on two strings compares ordinally and treats two nulls as equal, matching
        // the ordinal ordering used in CompareTo.
        return (string.Equals(accountHash, obj.accountHash)) && (string.Equals(domainHash, obj.domainHash));
}
      else
  {
        return false;
}
}
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) => ((obj is SignatureHashes v) && (this.Equals(v, comp)));
    public bool Equals(SignatureHashes obj) => (obj != null) && (string.Equals(accountHash, obj.accountHash)) && (string.Equals(domainHash, obj.domainHash));
    public sealed override bool Equals(object obj) => ((obj is SignatureHashes v) && (Equals(v)));
}
}
