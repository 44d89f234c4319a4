using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The owner view of a user account that exists: its owner reference (the full name as display name, else the user
    /// name) and its state, disabled where the account is suspended or not valid, active otherwise.
    /// </summary>
    public static class OwnerViewExtensions
    {
        public static OwnerView ToOwnerView(this UserAccountEntity account) =>
            new OwnerView(OwnerRef.Create(account.UserId, account.UserName, account.FullName),
                account.State.IsSuspendedOrIllegal() ? OwnerUserState.Disabled : OwnerUserState.Active);
    }
}
