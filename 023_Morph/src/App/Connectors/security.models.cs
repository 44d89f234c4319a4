/*
 * Maps a user account entity to its user identifier by returning the entity's UserId value.
 */
namespace App.Connectors
{
    internal static class AccountMappings
    {
        internal static class UserIdFromAccount
        {
            /// <summary>
            /// Reads x.UserId directly, so passing a null entity throws NullReferenceException.
            /// </summary>
            internal static global::Morph.Server.FSLogic.Models.UserId Invoke(global::Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity x)
            {
                return x.UserId;
            }
        }
    }
}
