using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    /// <summary>Who made a change to the identities: the user of the initiator context.</summary>
    public static class UserAccountRefHelper
    {
        public static UserAccountRef FromInitiatorContext(InitiatorContext initiatorContext) =>
            UserAccountRef.NewUserAccountRef(initiatorContext.UserIdentity.UserName, initiatorContext.UserIdentity.UserId);
    }
}
