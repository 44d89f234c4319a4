using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities;

/// <summary>
/// One user account as the identities database holds it, with the outcome of its signature check
/// in <see cref="State"/>.
/// </summary>
[Serializable]
public sealed class UserAccountEntity : IEquatable<UserAccountEntity>, IStructuralEquatable
{
    internal UserId userId;
    internal FSharpOption<string> fullName;
    internal FSharpOption<string> email;
    internal UserName userName;
    internal UserAccountValidatableState state;
    internal FSharpOption<string> notes;
    internal DateTime lastUpdated;
    internal DocumentVersion rowVersion;
    internal IdPId[] identityProviders;
    internal UserPermissionConfiguration userPermissionConfiguration;
    internal FSharpOption<DateTime> lastSignIn;
    internal UserKind userKind;

    public UserAccountEntity(UserId userId, FSharpOption<string> fullName, FSharpOption<string> email, UserName userName, UserAccountValidatableState state, FSharpOption<string> notes, DateTime lastUpdated, DocumentVersion rowVersion, IdPId[] identityProviders, UserPermissionConfiguration userPermissionConfiguration, FSharpOption<DateTime> lastSignIn, UserKind userKind)
    {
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

    public UserId UserId => this.userId;

    public FSharpOption<string> FullName => this.fullName;

    public FSharpOption<string> Email => this.email;

    public UserName UserName => this.userName;

    public UserAccountValidatableState State => this.state;

    public FSharpOption<string> Notes => this.notes;

    public DateTime LastUpdated => this.lastUpdated;

    public DocumentVersion RowVersion => this.rowVersion;

    public IdPId[] IdentityProviders => this.identityProviders;

    public UserPermissionConfiguration UserPermissionConfiguration => this.userPermissionConfiguration;

    public FSharpOption<DateTime> LastSignIn => this.lastSignIn;

    public UserKind UserKind => this.userKind;

    /// <summary>The user name as the UserAccounts table keeps it unique (its column UserNameNormalized).</summary>
    public string UserNameNormalized => this.userName?.NormalizedValue;

    /// <summary>The e-mail as the UserAccounts table compares it (its column EmailNormalized).</summary>
    public FSharpOption<string> EmailNormalized => this.email == null ? null : FSharpOption<string>.Some(this.email.Value.ToLowerInvariant());

    /// <summary>
    /// The user-editable part: name, full name, e-mail, notes and the state without its signature
    /// check.
    /// </summary>
    public UserAccountContent GetUserAccountContent() =>
        new UserAccountContent(this.userName, this.fullName, this.email, this.notes, this.state.GetStateRaw());

    public bool Equals(object obj, IEqualityComparer comp) =>
        obj is UserAccountEntity other
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.userId, other.userId)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.fullName, other.fullName)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.email, other.email)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.userName, other.userName)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.state, other.state)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.notes, other.notes)
        && this.lastUpdated.Equals(other.lastUpdated)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.rowVersion, other.rowVersion)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.identityProviders, other.identityProviders)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.userPermissionConfiguration, other.userPermissionConfiguration)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.lastSignIn, other.lastSignIn)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.userKind, other.userKind);

    public bool Equals(UserAccountEntity other) => this.Equals(other, LanguagePrimitives.GenericEqualityComparer);

    public override bool Equals(object obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

    public int GetHashCode(IEqualityComparer comp)
    {
        int num = 0;
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.userKind) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.lastSignIn) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.identityProviders) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.rowVersion) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.lastUpdated.GetHashCode() + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.state) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.userName) + ((num << 6) + (num >> 2)));
        return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.userId) + ((num << 6) + (num >> 2)));
    }

    public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public override string ToString() => $"UserAccountEntity {this.userId} {this.userName?.AsString()}";
}
