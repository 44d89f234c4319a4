/*
 * Defines two row types for the identities database, one for roles and one for role assignments,
 * as F# records whose properties can also be set. A data mapper can fill a row through the empty
 * constructor and the setters, or code can build one through the full constructor. Each type
 * supplies ordering, equality and hashing. The leading string keys are compared in place with
 * ordinal string rules, and the rest of the work goes to RowComparisonHelpers. The types share no
 * state, and their methods can be called in any order.
 */
using System;
using AuthorizationStateMachines;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Collections.ListModule;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
  /// <summary>
  /// One role record. CLIMutable gives it a parameterless constructor and property setters, and the
  /// RecordType mapping lets F# reflection and printing treat it as a record.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.CLIMutableAttribute]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class RoleRow : IEquatable<RoleRow>, IComparable<RoleRow>, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable, IComparable
  {
    /// <summary>
    /// The backing fields are internal, so code in the same assembly, such as RowComparisonHelpers,
    /// can read them directly. DebuggerBrowsable Never hides them, so a debugger shows only the
    /// matching properties.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleName;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleNameNormalized;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleType;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleKind;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string resourceId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string scope;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string rolePermissionsXml;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string documentRev;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal long lastUpdated;

    /// <summary>
    /// From C#, a missing note is F# None, which is a null reference. Check it with
    /// FSharpOption&lt;string&gt;.get_IsNone or a null test before reading Value.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal FSharpOption<string> notes;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string signature;

    /// <summary>
    /// The Field index is the position of this member in the F# record, from 0 to 11 here. F#
    /// reflection builds and reads records by these indexes, so they must follow the order of the
    /// constructor parameters when a field is added or moved.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string RoleId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string RoleName
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleName; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleName = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string RoleNameNormalized
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleNameNormalized; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleNameNormalized = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public string RoleType
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleType; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleType = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public string RoleKind
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleKind; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleKind = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public string ResourceId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.resourceId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.resourceId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public string Scope
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.scope; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.scope = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public string RolePermissionsXml
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.rolePermissionsXml; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.rolePermissionsXml = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public string DocumentRev
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.documentRev; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.documentRev = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
    public long LastUpdated
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.lastUpdated; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.lastUpdated = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
    public FSharpOption<string> Notes
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.notes; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.notes = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
    public string Signature
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.signature; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.signature = value; }
    }

    /// <summary>
    /// DynamicDependency keeps every field and property of the type when the app is trimmed,
    /// because printing and mapping reach them only by reflection. The constructor stores each
    /// argument as given and checks none of them, so null strings are kept.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleRow))]
    public RoleRow(string roleId, string roleName, string roleNameNormalized, string roleType, string roleKind, string resourceId, string scope, string rolePermissionsXml, string documentRev, long lastUpdated, FSharpOption<string> notes, string signature)
    {
      this.roleId = roleId;
      this.roleName = roleName;
      this.roleNameNormalized = roleNameNormalized;
      this.roleType = roleType;
      this.roleKind = roleKind;
      this.resourceId = resourceId;
      this.scope = scope;
      this.rolePermissionsXml = rolePermissionsXml;
      this.documentRev = documentRev;
      this.lastUpdated = lastUpdated;
      this.notes = notes;
      this.signature = signature;
    }

    // Compiler-added empty constructor for support for Dapper mapping and ORM tools
    public RoleRow() { }

    /// <summary>
    /// Formats the row with the F# "%+A" structured format, which walks the record by reflection
    /// and lists its fields. A new format object is built on each call.
    /// </summary>
    public override string ToString() => PrintFormatToString(new PrintfFormat<FSharpFunc<RoleRow, string>, Unit, string, string, RoleRow>("%+A")).Invoke(this);

    /// <summary>
    /// Nulls sort first: a non-null row compared with null gives 1. The string fields are compared
    /// with ordinal rules, which are case-sensitive and culture-free. The first nonzero result is
    /// returned as it is. For example, roleId "a" against "B" returns a positive number, because
    /// 'a' (0x61) comes after 'B' (0x42).
    /// </summary>
    public int CompareTo(RoleRow obj)
    {
      if (this is null) { return ((object)obj is null) ? 0 : -1;}
      if ((object)obj is null) { return 1; }
      int num;

      System.Collections.IComparer localComp = GenericComparer;
      num = string.CompareOrdinal(roleId, obj.roleId);
      if (num < 0) { return num; }
      if (num > 0) { return num; }

      localComp = GenericComparer;
      num = string.CompareOrdinal(roleName, obj.roleName);
      if (num < 0) { return num; }
      if (num > 0) { return num; }

      localComp = GenericComparer;
      // A negative result on roleNameNormalized returns at once. Otherwise its result, zero or
      // positive, goes to CompareRoleRowTail together with both rows.
      num = string.CompareOrdinal(roleNameNormalized, obj.roleNameNormalized);
      if (num < 0) { return num; }
      return RowComparisonHelpers.CompareRoleRowTail(this, obj, num, null);
    }

    /// <summary>
    /// The cast means a non-RoleRow argument throws InvalidCastException. A null argument gets
    /// through the cast and returns 1 under the null rule.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((RoleRow)obj);
    /// <summary>
    /// Keeps the same ordinal order on roleId, roleName and roleNameNormalized no matter which
    /// comparer is passed. The comparer reaches only CompareRoleRowTailWith.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      // The cast runs before the null checks, so an object of another type throws here instead of
      // being ordered.
      RoleRow tobj = (RoleRow)(obj);
      if (this is null) { return ((object)(obj) is null) ? 0 : -1;}
      if ((object)(RoleRow)obj is null) { return 1; }
      int num;
      num = string.CompareOrdinal(roleId, tobj.roleId);
      if (num < 0) { return num; }
      if (num > 0) { return num; }
      num = string.CompareOrdinal(roleName, tobj.roleName);
      if (num < 0) { return num; }
      if (num > 0) { return num; }
      num = string.CompareOrdinal(roleNameNormalized, tobj.roleNameNormalized);
      if (num < 0) { return num; }
      return RowComparisonHelpers.CompareRoleRowTailWith(comp, this, tobj, num, null);
    }
    /// <summary>
    /// The whole hash comes from HashRoleRow, which gets the supplied comparer and this row.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      if (this is null) { return 0; }
      return RowComparisonHelpers.HashRoleRow(comp, this, null);
    }

    /// <summary>
    /// Uses the F# GenericEqualityComparer, the same comparer that F# structural hashing would pass
    /// in.
    /// </summary>
    public override int GetHashCode() => GetHashCode(GenericEqualityComparer);

    /// <summary>
    /// string.Equals is ordinal and case-sensitive, and two null strings count as equal. The
    /// &amp;&amp; chain stops early, so the helper is called only when the three leading strings
    /// match.
    /// </summary>
    public bool Equals(RoleRow obj, System.Collections.IEqualityComparer comp)
    {
      if (this is null) { return (object)obj is null; }
      if ((object)obj is null) { return false; }
      return string.Equals(roleId, obj.roleId) && string.Equals(roleName, obj.roleName) && string.Equals(roleNameNormalized, obj.roleNameNormalized) && RowComparisonHelpers.EqualsRoleRowTailWith(this, obj, comp, null);
    }

    /// <summary>
    /// Returns false for null or for an object of another type, with no exception, unlike
    /// CompareTo(object).
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) => (object)obj is RoleRow tobj && Equals(tobj, comp);

    /// <summary>
    /// Checks roleId and roleName in place, then leaves the rest of the equality test to
    /// EqualsRoleRowTail.
    /// </summary>
    public bool Equals(RoleRow obj)
    {
      if (this is null) { return (object)obj is null; }
      if ((object)obj is null) { return false; }
      return string.Equals(roleId, obj.roleId) && string.Equals(roleName, obj.roleName) && RowComparisonHelpers.EqualsRoleRowTail(this, obj, null);
    }

    /// <summary>
    /// A null argument or one of another type gives false. Otherwise the typed Equals decides.
    /// </summary>
    public override bool Equals(object obj) => (object)obj is RoleRow tobj && Equals(tobj);
  }

  /// <summary>
  /// One record that ties a role, by roleId, to a scope and resource, with an optional user id and
  /// an optional group id. It has the same CLIMutable record shape, so mappers can fill it through
  /// the setters.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.CLIMutableAttribute]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class RoleAssignmentRow : IEquatable<RoleAssignmentRow>, IComparable<RoleAssignmentRow>, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable, IComparable
  {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleAssignmentId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string roleId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string scope;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string resourceId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string assignmentKind;

    /// <summary>
    /// userId and groupId are F# options, so from C# None is null. The row itself does not enforce
    /// how many of the two are set.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal FSharpOption<string> userId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal FSharpOption<string> groupId;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal long firstlyAssignedOn;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal long assignedOn;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string signature;

    /// <summary>
    /// As in RoleRow, the Field indexes 0 to 9 must follow the order of the constructor parameters
    /// for F# reflection to build and read the record correctly.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string RoleAssignmentId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleAssignmentId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleAssignmentId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public string RoleId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.roleId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.roleId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string Scope
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.scope; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.scope = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public string ResourceId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.resourceId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.resourceId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public string AssignmentKind
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.assignmentKind; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.assignmentKind = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public FSharpOption<string> UserId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.userId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.userId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public FSharpOption<string> GroupId
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.groupId; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.groupId = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public long FirstlyAssignedOn
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.firstlyAssignedOn; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.firstlyAssignedOn = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public long AssignedOn
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.assignedOn; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.assignedOn = value; }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
    public string Signature
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get { return this.signature; }
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      set { this.signature = value; }
    }

    /// <summary>
    /// Keeps all members for reflection when the app is trimmed. The constructor stores every
    /// argument as given and validates none.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleAssignmentRow))]
    public RoleAssignmentRow(string roleAssignmentId, string roleId, string scope, string resourceId, string assignmentKind, FSharpOption<string> userId, FSharpOption<string> groupId, long firstlyAssignedOn, long assignedOn, string signature)
    {
      this.roleAssignmentId = roleAssignmentId;
      this.roleId = roleId;
      this.scope = scope;
      this.resourceId = resourceId;
      this.assignmentKind = assignmentKind;
      this.userId = userId;
      this.groupId = groupId;
      this.firstlyAssignedOn = firstlyAssignedOn;
      this.assignedOn = assignedOn;
      this.signature = signature;
    }

    // Compiler-added empty constructor for support for Dapper mapping and ORM tools
    public RoleAssignmentRow() { }

    /// <summary>
    /// Prints the assignment with the F# "%+A" structured format, which reflects over the fields on
    /// each call.
    /// </summary>
    public override string ToString() => PrintFormatToString(new PrintfFormat<FSharpFunc<RoleAssignmentRow, string>, Unit, string, string, RoleAssignmentRow>("%+A")).Invoke(this);

    /// <summary>
    /// Nulls sort first. roleAssignmentId is compared in place with ordinal rules, and a difference
    /// there decides the result. On a tie, CompareRoleAssignmentRowTail decides the rest and is not
    /// given the tie value.
    /// </summary>
    public int CompareTo(RoleAssignmentRow obj)
    {
      if (this is null) { return ((object)obj is null) ? 0 : -1;}
      if ((object)obj is null) { return 1; }
      int num;

      System.Collections.IComparer localComp = GenericComparer;
      num = string.CompareOrdinal(roleAssignmentId, obj.roleAssignmentId);
      if (num < 0) { return num; }
      if (num > 0) { return num; }
      return RowComparisonHelpers.CompareRoleAssignmentRowTail(this, obj, null);
    }

    /// <summary>
    /// A non-RoleAssignmentRow argument throws InvalidCastException, and null returns 1.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((RoleAssignmentRow)obj);
    /// <summary>
    /// The comparer does not affect roleAssignmentId, which is always compared ordinally.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      // The cast comes first, so a wrong type throws before any null check.
      RoleAssignmentRow tobj = (RoleAssignmentRow)(obj);
      if (this is null) { return ((object)(obj) is null) ? 0 : -1;}
      if ((object)(RoleAssignmentRow)obj is null) { return 1; }
      int num;
      num = string.CompareOrdinal(roleAssignmentId, tobj.roleAssignmentId);
      // Only a negative result returns early. Zero or a positive result goes to
      // CompareRoleAssignmentRowTailWith with the comparer and both rows.
      if (num < 0) { return num; }
      return RowComparisonHelpers.CompareRoleAssignmentRowTailWith(comp, this, tobj, num, null);
    }
    /// <summary>
    /// The hash comes entirely from HashRoleAssignmentRow with the supplied comparer.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      if (this is null) { return 0; }
      return RowComparisonHelpers.HashRoleAssignmentRow(comp, this, null);
    }

    /// <summary>
    /// Passes the F# GenericEqualityComparer into the comparer-based hash.
    /// </summary>
    public override int GetHashCode() => GetHashCode(GenericEqualityComparer);

    /// <summary>
    /// roleAssignmentId is checked first with ordinal, case-sensitive equality. The helper runs
    /// only when the ids match.
    /// </summary>
    public bool Equals(RoleAssignmentRow obj, System.Collections.IEqualityComparer comp)
    {
      if (this is null) { return (object)obj is null; }
      if ((object)obj is null) { return false; }
      return string.Equals(roleAssignmentId, obj.roleAssignmentId) && RowComparisonHelpers.EqualsRoleAssignmentRowTailWith(this, obj, comp, null);
    }

    /// <summary>
    /// Null or an object of another type gives false without throwing.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) => (object)obj is RoleAssignmentRow tobj && Equals(tobj, comp);

    /// <summary>
    /// After the null checks, the whole field comparison is done by EqualsRoleAssignmentRowTail.
    /// </summary>
    public bool Equals(RoleAssignmentRow obj)
    {
      if (this is null) { return (object)obj is null; }
      if ((object)obj is null) { return false; }
      return RowComparisonHelpers.EqualsRoleAssignmentRowTail(this, obj, null);
    }

    /// <summary>
    /// A typed match goes to Equals(RoleAssignmentRow), and any other value returns false.
    /// </summary>
    public override bool Equals(object obj) => (object)obj is RoleAssignmentRow tobj && Equals(tobj);
  }
}
