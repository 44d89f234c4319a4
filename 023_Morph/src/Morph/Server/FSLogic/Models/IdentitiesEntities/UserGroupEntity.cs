using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities;

/// <summary>
/// One user group as the identities database holds it: a group of an identity provider, linked
/// into the server, with the outcome of its signature check in <see cref="State"/>.
/// </summary>
[Serializable]
public sealed class UserGroupEntity : IEquatable<UserGroupEntity>, IStructuralEquatable, IComparable<UserGroupEntity>, IComparable, IStructuralComparable
{
    internal UserGroupId userGroupId;
    internal string displayName;
    internal IdPId idPId;
    internal string extGroupObjectId;
    internal FSharpOption<string> extGroupPrincipalName;
    internal UserGroupValidatableState state;
    internal FSharpOption<string> notes;
    internal DocumentVersion rowVersion;
    internal DateTime lastUpdated;
    internal DateTime createdOn;
    internal FSharpOption<UserAccountRef> linkedBy;
    internal DocumentVersion documentRev;

    public UserGroupEntity(UserGroupId userGroupId, string displayName, IdPId idPId, string extGroupObjectId, FSharpOption<string> extGroupPrincipalName, UserGroupValidatableState state, FSharpOption<string> notes, DocumentVersion rowVersion, DateTime lastUpdated, DateTime createdOn, FSharpOption<UserAccountRef> linkedBy, DocumentVersion documentRev)
    {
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

    public UserGroupId UserGroupId => this.userGroupId;

    public string DisplayName => this.displayName;

    public IdPId IdPId => this.idPId;

    public string ExtGroupObjectId => this.extGroupObjectId;

    public FSharpOption<string> ExtGroupPrincipalName => this.extGroupPrincipalName;

    public UserGroupValidatableState State => this.state;

    public FSharpOption<string> Notes => this.notes;

    public DocumentVersion RowVersion => this.rowVersion;

    public DateTime LastUpdated => this.lastUpdated;

    public DateTime CreatedOn => this.createdOn;

    public FSharpOption<UserAccountRef> LinkedBy => this.linkedBy;

    public DocumentVersion DocumentRev => this.documentRev;

    /// <summary>Groups sort by id, then display name, then identity provider.</summary>
    public int CompareTo(object obj, IComparer comp)
    {
        var other = (UserGroupEntity)obj;
        if (other is null) return 1;
        int n = this.userGroupId.CompareTo(other.userGroupId, comp);
        if (n != 0) return n;
        n = string.CompareOrdinal(this.displayName, other.displayName);
        if (n != 0) return n;
        n = this.idPId.CompareTo(other.idPId, comp);
        if (n != 0) return n;
        n = string.CompareOrdinal(this.extGroupObjectId, other.extGroupObjectId);
        if (n != 0) return n;
        n = this.lastUpdated.CompareTo(other.lastUpdated);
        if (n != 0) return n;
        return this.createdOn.CompareTo(other.createdOn);
    }

    public int CompareTo(UserGroupEntity other) => this.CompareTo(other, LanguagePrimitives.GenericComparer);

    public int CompareTo(object obj) => this.CompareTo(obj, LanguagePrimitives.GenericComparer);

    public bool Equals(object obj, IEqualityComparer comp) =>
        obj is UserGroupEntity other
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.userGroupId, other.userGroupId)
        && string.Equals(this.displayName, other.displayName)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.idPId, other.idPId)
        && string.Equals(this.extGroupObjectId, other.extGroupObjectId)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.extGroupPrincipalName, other.extGroupPrincipalName)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.state, other.state)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.notes, other.notes)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.rowVersion, other.rowVersion)
        && this.lastUpdated.Equals(other.lastUpdated)
        && this.createdOn.Equals(other.createdOn)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.linkedBy, other.linkedBy)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.documentRev, other.documentRev);

    public bool Equals(UserGroupEntity other) => this.Equals(other, LanguagePrimitives.GenericEqualityComparer);

    public override bool Equals(object obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

    public int GetHashCode(IEqualityComparer comp)
    {
        int num = 0;
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.documentRev) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.rowVersion) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.state) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.extGroupObjectId == null ? 0 : this.extGroupObjectId.GetHashCode()) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.idPId) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((this.displayName == null ? 0 : this.displayName.GetHashCode()) + ((num << 6) + (num >> 2)));
        return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.userGroupId) + ((num << 6) + (num >> 2)));
    }

    public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public override string ToString() => $"UserGroupEntity {this.userGroupId} {this.displayName}";
}
