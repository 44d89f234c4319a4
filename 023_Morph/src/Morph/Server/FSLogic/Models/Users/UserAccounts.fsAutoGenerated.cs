/*
 * Defines two immutable record types for a user account and a user group. Each is built once
 * through a constructor that takes every field, and is then read through get-only properties. Both
 * types give value equality: the first few fields are checked inline and the rest are passed to
 * EntityComparison.StructuralHelpers, which also computes the hash codes. When fields change,
 * those helpers must stay consistent with Equals, or equal objects could hash differently. The
 * group type also defines an ordering, and the account type can reduce itself to a
 * UserAccountContent holding only its editable details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Users {
  /// <summary>
  /// Account record with twelve fields fixed at construction; nothing here sets them afterwards, so
  /// a changed account means a new instance. It implements equality and structural equality but has
  /// no CompareTo, unlike UserGroupEntity below.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute()]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class UserAccountEntity : IEquatable<UserAccountEntity>, global::System.Collections.IStructuralEquatable {
    /// <summary>
    /// Backing fields are internal and hidden from the debugger, so their values show up through
    /// the matching public properties instead.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.Users.UserId userId;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<string> fullName;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<string> email;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.Users.UserName userName;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.Users.UserAccountValidatableState state;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<string> notes;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.DateTime lastUpdated;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.DocumentVersion rowVersion;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.IdPId[] identityProviders;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.UserPermissions.UserPermissionConfiguration userPermissionConfiguration;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<global::System.DateTime> lastSignIn;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.UserPermissions.UserKind userKind;
    /// <summary>
    /// The CompilationMapping index records each field's position in the record, running 0 to 11 in
    /// the same order as the constructor parameters; keep these aligned when adding or moving a
    /// field.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public Morph.Server.FSLogic.Models.Users.UserId UserId { get { return this.userId; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public Microsoft.FSharp.Core.FSharpOption<string> FullName { get { return this.fullName; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public Microsoft.FSharp.Core.FSharpOption<string> Email { get { return this.email; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public Morph.Server.FSLogic.Models.Users.UserName UserName { get { return this.userName; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public Morph.Server.FSLogic.Models.Users.UserAccountValidatableState State { get { return this.state; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public Microsoft.FSharp.Core.FSharpOption<string> Notes { get { return this.notes; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public global::System.DateTime LastUpdated { get { return this.lastUpdated; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public Morph.Server.FSLogic.Models.DocumentVersion RowVersion { get { return this.rowVersion; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public Morph.Server.FSLogic.Models.IdPId[] IdentityProviders { get { return this.identityProviders; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
    public Morph.Server.FSLogic.Models.UserPermissions.UserPermissionConfiguration UserPermissionConfiguration { get { return this.userPermissionConfiguration; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
    public Microsoft.FSharp.Core.FSharpOption<global::System.DateTime> LastSignIn { get { return this.lastSignIn; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
    public Morph.Server.FSLogic.Models.UserPermissions.UserKind UserKind { get { return this.userKind; } }

    /// <summary>
    /// Assigns every parameter straight to its field with no validation or null checks; callers are
    /// responsible for supplying a consistent account.
    /// </summary>
    public UserAccountEntity(Morph.Server.FSLogic.Models.Users.UserId userId, Microsoft.FSharp.Core.FSharpOption<string> fullName, Microsoft.FSharp.Core.FSharpOption<string> email, Morph.Server.FSLogic.Models.Users.UserName userName, Morph.Server.FSLogic.Models.Users.UserAccountValidatableState state, Microsoft.FSharp.Core.FSharpOption<string> notes, global::System.DateTime lastUpdated, Morph.Server.FSLogic.Models.DocumentVersion rowVersion, Morph.Server.FSLogic.Models.IdPId[] identityProviders, Morph.Server.FSLogic.Models.UserPermissions.UserPermissionConfiguration userPermissionConfiguration, Microsoft.FSharp.Core.FSharpOption<global::System.DateTime> lastSignIn, Morph.Server.FSLogic.Models.UserPermissions.UserKind userKind) {
      this.userId = userId;
      this.fullName = fullName;
      this.email = email;
      this.userName = userName;
      this.state = state;
      this.notes = notes;
      this.lastUpdated = lastUpdated;
      this.rowVersion = rowVersion;
      this.identityProviders = identityProviders;
      this.userPermissionConfiguration = userPermissionConfiguration;
      this.lastSignIn = lastSignIn;
      this.userKind = userKind;
    }

    public override string ToString() {
      // The "%+A" format prints the record in F# structured form with field labels, so the result
      // includes every field, email and notes among them.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Users.UserAccountEntity,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Users.UserAccountEntity,string>,global::Microsoft.FSharp.Core.Unit,string,string,global::Morph.Server.FSLogic.Models.Users.UserAccountEntity>("%+A")).Invoke(this);
    }

    public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
      if (this == null)
      return 0;
      // Hashing is done entirely by the helper, which receives the caller's comparer, this
      // instance and a null third argument.
      return global::EntityComparison.StructuralHelpers.UserAccountHashCode(comp, this, null);
    }
    public sealed override int GetHashCode() {
      // The parameterless hash uses F#'s GenericEqualityComparer, so hash-based collections get
      // the structural hash rather than a reference-based one.
      return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
      if (this == null)
      return obj == null;
      else {
        // The as-cast yields null both for a null argument and for an object of another type, so
        // either case returns false below.
        var tmp1 = obj as global::Morph.Server.FSLogic.Models.Users.UserAccountEntity;
        if (null == tmp1)
        return false;
        else {
          var tmp3 = (tmp1);
          // Checks userId, fullName, email and userName with the supplied comparer, stopping at
          // the first mismatch; only when all four match does the helper compare the remaining
          // fields.
          return this.userId.Equals(tmp3.userId, comp) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, this.fullName, tmp3.fullName) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, this.email, tmp3.email) && this.userName.Equals(tmp3.userName, comp) && global::EntityComparison.StructuralHelpers.UserAccountRemainingFieldsEqualWith(this, tmp3, comp, null);
        }
      }
    }
    /// <summary>
    /// Projects the account onto its content: user name, full name, email, notes and the raw form
    /// of the state from GetStateRaw.
    /// </summary>
    public UserAccountContent GetUserAccountContent() {
      // Id, row version, timestamps, identity providers, permission configuration, last sign-in
      // and user kind are not passed, so they are absent from the returned content.
      return new UserAccountContent(userName, fullName, email, notes, state.GetStateRaw());
    }

    public bool Equals(UserAccountEntity obj) {
      if (this == null)
      return obj == null;
      else {
        if (obj == null)
        return false;
        else {
          // The typed overload checks userId and fullName directly, then leaves the other fields
          // to a helper called without any comparer argument.
          return this.userId.Equals(obj.userId) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(this.fullName, obj.fullName) && global::EntityComparison.StructuralHelpers.UserAccountRemainingFieldsEqual(this, obj, null);
        }
      }
    }
    public sealed override bool Equals(object obj) {
      // Null or a non-account object gives false; an account goes to the typed Equals above.
      var tmp1 = obj as global::Morph.Server.FSLogic.Models.Users.UserAccountEntity;
      if (null != tmp1)
      return this.Equals(tmp1);
      else
      return false;
    }
  }

  /// <summary>
  /// Group record that, besides equality, supports ordering through IComparable and
  /// IStructuralComparable, so collections of groups can be sorted with default comparers.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.RequireQualifiedAccessAttribute()]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class UserGroupEntity : IEquatable<UserGroupEntity>, global::System.Collections.IStructuralEquatable, global::System.IComparable<UserGroupEntity>, global::System.IComparable, global::System.Collections.IStructuralComparable {
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.Users.UserGroupId userGroupId;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string displayName;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.IdPId idPId;
    /// <summary>
    /// The external object id is a plain string rather than an option, and equality compares it
    /// with String.Equals, which is ordinal and case-sensitive.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string extGroupObjectId;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<string> extGroupPrincipalName;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.Users.UserGroupValidatableState state;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<string> notes;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.DocumentVersion rowVersion;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.DateTime lastUpdated;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.DateTime createdOn;
    /// <summary>
    /// Optional reference to the account linked to this group; None is stored as null.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.Users.UserAccountRef> linkedBy;
    /// <summary>
    /// A second DocumentVersion next to rowVersion; the two are separate fields and each takes part
    /// in equality through the helpers.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.Server.FSLogic.Models.DocumentVersion documentRev;
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public Morph.Server.FSLogic.Models.Users.UserGroupId UserGroupId { get { return this.userGroupId; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string DisplayName { get { return this.displayName; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public Morph.Server.FSLogic.Models.IdPId IdPId { get { return this.idPId; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public string ExtGroupObjectId { get { return this.extGroupObjectId; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public Microsoft.FSharp.Core.FSharpOption<string> ExtGroupPrincipalName { get { return this.extGroupPrincipalName; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public Morph.Server.FSLogic.Models.Users.UserGroupValidatableState State { get { return this.state; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public Microsoft.FSharp.Core.FSharpOption<string> Notes { get { return this.notes; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public Morph.Server.FSLogic.Models.DocumentVersion RowVersion { get { return this.rowVersion; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public global::System.DateTime LastUpdated { get { return this.lastUpdated; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
    public global::System.DateTime CreatedOn { get { return this.createdOn; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
    public Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.Users.UserAccountRef> LinkedBy { get { return this.linkedBy; } }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
    public Morph.Server.FSLogic.Models.DocumentVersion DocumentRev { get { return this.documentRev; } }

    /// <summary>
    /// Stores each argument as given, with no checks, in the same order as the field indexes 0 to
    /// 11.
    /// </summary>
    public UserGroupEntity(Morph.Server.FSLogic.Models.Users.UserGroupId userGroupId, string displayName, Morph.Server.FSLogic.Models.IdPId idPId, string extGroupObjectId, Microsoft.FSharp.Core.FSharpOption<string> extGroupPrincipalName, Morph.Server.FSLogic.Models.Users.UserGroupValidatableState state, Microsoft.FSharp.Core.FSharpOption<string> notes, Morph.Server.FSLogic.Models.DocumentVersion rowVersion, global::System.DateTime lastUpdated, global::System.DateTime createdOn, Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.Users.UserAccountRef> linkedBy, Morph.Server.FSLogic.Models.DocumentVersion documentRev) {
      this.userGroupId = userGroupId;
      this.displayName = displayName;
      this.idPId = idPId;
      this.extGroupObjectId = extGroupObjectId;
      this.extGroupPrincipalName = extGroupPrincipalName;
      this.state = state;
      this.notes = notes;
      this.rowVersion = rowVersion;
      this.lastUpdated = lastUpdated;
      this.createdOn = createdOn;
      this.linkedBy = linkedBy;
      this.documentRev = documentRev;
    }

    public override string ToString() {
      // Same structured "%+A" rendering as the account type, listing every group field with its
      // label.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Users.UserGroupEntity,string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.Users.UserGroupEntity,string>,global::Microsoft.FSharp.Core.Unit,string,string,global::Morph.Server.FSLogic.Models.Users.UserGroupEntity>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders groups by userGroupId, then displayName, then idPId, then the remaining fields via
    /// the helper; the first nonzero result decides.
    /// </summary>
    public int CompareTo(UserGroupEntity obj) {
      if (this == null)
      return obj == null?0:-1;
      else {
        // A non-null group always sorts after a null one, returning 1.
        if (obj == null)
        return 1;
        else {
          // Each key comparison returns immediately when its result is nonzero; only a tie falls
          // through to the next key.
          int i = 0;
          // The typed overload always uses F#'s GenericComparer for the id, whatever comparer the
          // caller might prefer.
          i = this.userGroupId.CompareTo(obj.userGroupId, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
          if (i < 0)
          return i;
          else if (i > 0)
          return i;
          // CompareOrdinal compares UTF-16 code units, so ordering is case-sensitive and
          // culture-independent, and a null name sorts before any string. For example, "Admins"
          // versus "admins" compares 'A' (65) with 'a' (97) and returns a negative value, so
          // "Admins" sorts first.
          i = global::System.String.CompareOrdinal(this.displayName, obj.displayName);
          if (i < 0)
          return i;
          else if (i > 0)
          return i;
          // Groups with equal ids and names are then ordered by identity-provider id; a tie here
          // hands the rest to UserGroupRemainingFieldsCompare.
          i = this.idPId.CompareTo(obj.idPId, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
          if (i < 0)
          return i;
          else if (i > 0)
          return i;
          else
          return global::EntityComparison.StructuralHelpers.UserGroupRemainingFieldsCompare(this, obj, null);
        }
      }
    }
    public int CompareTo(object obj) {
      // The direct cast lets null through, which the typed CompareTo answers with 1; an object
      // that is not a UserGroupEntity throws InvalidCastException.
      return this.CompareTo((((UserGroupEntity)obj)));
    }
    public int CompareTo(object obj, global::System.Collections.IComparer comp) {
      // Casting before the null check is harmless for null, which stays null, but any other type
      // throws InvalidCastException before a comparison happens.
      var tmp1 = (((Morph.Server.FSLogic.Models.Users.UserGroupEntity)obj));
      if (this == null)
      return ((obj) == null?0:-1);
      else {
        if (((global::Morph.Server.FSLogic.Models.Users.UserGroupEntity)obj) == null)
        return 1;
        else {
          int i = 0;
          // The supplied comparer is used for the id and the identity-provider id, while
          // displayName below stays ordinal regardless of comp.
          i = this.userGroupId.CompareTo(tmp1.userGroupId, comp);
          if (i < 0)
          return i;
          else if (i > 0)
          return i;
          // Same ordinal name comparison as the typed overload, so both overloads order names
          // identically.
          i = global::System.String.CompareOrdinal(this.displayName, tmp1.displayName);
          if (i < 0)
          return i;
          else if (i > 0)
          return i;
          // A tie on all three keys passes comp through to the helper for the remaining fields.
          i = this.idPId.CompareTo(tmp1.idPId, comp);
          if (i < 0)
          return i;
          else if (i > 0)
          return i;
          else
          return global::EntityComparison.StructuralHelpers.UserGroupRemainingFieldsCompareWith(comp, this, tmp1, null);
        }
      }
    }
    public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
      if (this == null)
      return 0;
      // Hashing is delegated to the helper with the caller's comparer; it must give equal hashes
      // for groups that the Equals methods consider equal.
      return global::EntityComparison.StructuralHelpers.UserGroupHashCode(comp, this, null);
    }
    public sealed override int GetHashCode() {
      // Uses F#'s GenericEqualityComparer so dictionary and set lookups hash structurally.
      return GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
      if (this == null)
      return obj == null;
      else {
        // Null and objects of other types both become null here and produce false.
        var tmp1 = obj as global::Morph.Server.FSLogic.Models.Users.UserGroupEntity;
        if (null == tmp1)
        return false;
        else {
          var tmp3 = (tmp1);
          // Checks id, display name (ordinal and case-sensitive), identity-provider id and
          // external object id in that order, then the remaining fields via the helper, stopping
          // at the first mismatch.
          return (this.userGroupId.Equals(tmp3.userGroupId, comp) && global::System.String.Equals(this.displayName, tmp3.displayName) && this.idPId.Equals(tmp3.idPId, comp) && global::System.String.Equals(this.extGroupObjectId, tmp3.extGroupObjectId) && global::EntityComparison.StructuralHelpers.UserGroupRemainingFieldsEqualWith(this, tmp3, comp, null));
        }
      }
    }
    public bool Equals(UserGroupEntity obj) {
      if (this == null)
      return obj == null;
      else {
        if (obj == null)
        return false;
        else {
          // The typed overload checks id and display name directly and leaves every other field to
          // UserGroupRemainingFieldsEqual.
          return this.userGroupId.Equals(obj.userGroupId) && global::System.String.Equals(this.displayName, obj.displayName) && global::EntityComparison.StructuralHelpers.UserGroupRemainingFieldsEqual(this, obj, null);
        }
      }
    }
    public sealed override bool Equals(object obj) {
      // Anything that is not a group, including null, is unequal; a group goes to the typed
      // Equals.
      var tmp1 = obj as global::Morph.Server.FSLogic.Models.Users.UserGroupEntity;
      if (null != tmp1)
      return this.Equals(tmp1);
      else
      return false;
    }
  }
}
