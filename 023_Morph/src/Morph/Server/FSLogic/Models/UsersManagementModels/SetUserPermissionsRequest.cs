using System;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// The server-wide permissions a user holds from now on.
    /// </summary>
    [Serializable]
    public sealed class SetUserPermissionsRequest
    {
        public SetUserPermissionsRequest(UserId userId, ServerWideUserPermission[] serverWide)
        {
            this.userId = userId;
            this.serverWide = serverWide;
        }

        public UserId userId { get; }
        public ServerWideUserPermission[] serverWide { get; }
    }
}
