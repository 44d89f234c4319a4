using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// Turns a user's deferred login at an identity provider into a strict one, once the provider
    /// has told the object id behind the deferred name.
    /// </summary>
    [Serializable]
    public sealed class UpgradeToStrictUserLogin : IEquatable<UpgradeToStrictUserLogin>, IStructuralEquatable, IComparable<UpgradeToStrictUserLogin>, IComparable, IStructuralComparable
    {
        internal UserId userId;
        internal UserLoginId userLoginId;
        internal IdPId idPId;
        internal DeferredIdPObjectId deferredUserObjectId;
        internal string newUserPrincipalName;
        internal StrictIdPObjectId newStrictIdPObjectId;

        public UpgradeToStrictUserLogin(UserId userId, UserLoginId userLoginId, IdPId idPId, DeferredIdPObjectId deferredUserObjectId, string newUserPrincipalName, StrictIdPObjectId newStrictIdPObjectId)
        {
            this.userId = userId;
            this.userLoginId = userLoginId;
            this.idPId = idPId;
            this.deferredUserObjectId = deferredUserObjectId;
            this.newUserPrincipalName = newUserPrincipalName;
            this.newStrictIdPObjectId = newStrictIdPObjectId;
        }

        public UserId UserId => this.userId;

        public UserLoginId UserLoginId => this.userLoginId;

        public IdPId IdPId => this.idPId;

        public DeferredIdPObjectId DeferredUserObjectId => this.deferredUserObjectId;

        public string NewUserPrincipalName => this.newUserPrincipalName;

        public StrictIdPObjectId NewStrictIdPObjectId => this.newStrictIdPObjectId;

        // The names the compiled comparison helpers (App.Connectors.UserManagementOps) read the fields by.
        internal UserLoginId hhg => this.userLoginId;
        internal IdPId hhh => this.idPId;
        internal DeferredIdPObjectId hhi => this.deferredUserObjectId;
        internal string hhj => this.newUserPrincipalName;
        internal StrictIdPObjectId hhk => this.newStrictIdPObjectId;

        public int CompareTo(UpgradeToStrictUserLogin obj) => this.CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => this.CompareTo((UpgradeToStrictUserLogin)obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (UpgradeToStrictUserLogin)obj;
            if (other is null) return 1;
            int n = this.userId.CompareTo(other.userId, comp);
            if (n != 0) return n;
            n = this.userLoginId.CompareTo(other.userLoginId, comp);
            if (n != 0) return n;
            n = this.idPId.CompareTo(other.idPId, comp);
            if (n != 0) return n;
            n = this.deferredUserObjectId.CompareTo(other.deferredUserObjectId, comp);
            if (n != 0) return n;
            n = string.CompareOrdinal(this.newUserPrincipalName, other.newUserPrincipalName);
            if (n != 0) return n;
            return this.newStrictIdPObjectId.CompareTo(other.newStrictIdPObjectId, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (this.newStrictIdPObjectId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((this.newUserPrincipalName == null ? 0 : this.newUserPrincipalName.GetHashCode()) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (this.deferredUserObjectId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (this.idPId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (this.userLoginId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return -1640531527 + (this.userId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is UpgradeToStrictUserLogin other
            && this.userId.Equals(other.userId, comp)
            && this.userLoginId.Equals(other.userLoginId, comp)
            && this.idPId.Equals(other.idPId, comp)
            && this.deferredUserObjectId.Equals(other.deferredUserObjectId, comp)
            && string.Equals(this.newUserPrincipalName, other.newUserPrincipalName)
            && this.newStrictIdPObjectId.Equals(other.newStrictIdPObjectId, comp);

        public bool Equals(UpgradeToStrictUserLogin obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public override bool Equals(object obj) => obj is UpgradeToStrictUserLogin other && this.Equals(other);
    }
}
