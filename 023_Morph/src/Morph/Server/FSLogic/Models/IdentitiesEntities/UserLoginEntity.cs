using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// How a login is tied to the identity provider's user: Deferred of DeferredIdPObjectId (by a name the
    /// provider resolves later) | Strict of StrictIdPObjectId (by the provider's object id).
    /// </summary>
    [Serializable]
    public abstract class UserLoginLinkType
    {
        public static class Tags
        {
            public const int Deferred = 0;
            public const int Strict = 1;
        }

        public abstract int Tag { get; }

        public bool IsDeferred => this.Tag == Tags.Deferred;

        public bool IsStrict => this.Tag == Tags.Strict;

        public static UserLoginLinkType NewDeferred(DeferredIdPObjectId item) => new Deferred(item);

        public static UserLoginLinkType NewStrict(StrictIdPObjectId item) => new Strict(item);

        [Serializable]
        public sealed class Deferred : UserLoginLinkType
        {
            internal Deferred(DeferredIdPObjectId item) => this.Item = item;

            public DeferredIdPObjectId Item { get; }

            public override int Tag => Tags.Deferred;

            public override bool Equals(object obj) => obj is Deferred other && Equals(other.Item, this.Item);

            public override int GetHashCode() => HashCode.Combine(this.Tag, this.Item);
        }

        [Serializable]
        public sealed class Strict : UserLoginLinkType
        {
            internal Strict(StrictIdPObjectId item) => this.Item = item;

            public StrictIdPObjectId Item { get; }

            public override int Tag => Tags.Strict;

            public override bool Equals(object obj) => obj is Strict other && Equals(other.Item, this.Item);

            public override int GetHashCode() => HashCode.Combine(this.Tag, this.Item);
        }
    }

    /// <summary>
    /// One login of a user account at an identity provider, with the outcome of its signature check
    /// in <see cref="State"/>.
    /// </summary>
    [Serializable]
    public sealed class UserLoginEntity
    {
        public UserLoginEntity(UserLoginId userLoginId, UserId userId, IdPId idPId, string userPrincipalName, FSharpOption<string> notes,
            UserLoginLinkType linkType, FSharpOption<DateTime> lastSignin, UserLoginValidatableState state)
        {
            this.UserLoginId = userLoginId;
            this.UserId = userId;
            this.IdPId = idPId;
            this.UserPrincipalName = userPrincipalName;
            this.Notes = notes;
            this.LinkType = linkType;
            this.LastSignin = lastSignin;
            this.State = state;
        }

        public UserLoginId UserLoginId { get; }
        public UserId UserId { get; }
        public IdPId IdPId { get; }
        public string UserPrincipalName { get; }
        public FSharpOption<string> Notes { get; }
        public UserLoginLinkType LinkType { get; }
        public FSharpOption<DateTime> LastSignin { get; }
        public UserLoginValidatableState State { get; }

        /// <summary>The state and the last sign-in under the names the web console reads them by.</summary>
        public UserLoginValidatableState UserLoginState => this.State;

        public FSharpOption<DateTime> LastSignIn => this.LastSignin;

        public override string ToString() => $"UserLoginEntity {this.UserLoginId} {this.UserPrincipalName}";
    }
}
