using System;


namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// Ephemeral permissions exist just because of some context, for example signed-in with a one-time token.
    /// <br></br><br></br>
    /// NOTE: The <see cref="ServerWebAdmin"/> only gives access to configuration web pages, not the web task execution or download web pages!
    /// </summary>
    [Serializable]
    public enum EphemeralUserPermission
    {
        /// <summary>
        /// Nothing is allowed.
        /// </summary>
        None = 0,
        /// <summary>
        /// Allows to use WebAdmin pages but gives no extra access to spaces.
        /// </summary>
        ServerWebAdmin = 1,
        /// <summary>
        /// Allows to use an Admin Rescue signed request to access web admin and fix broken server configuration
        /// or update the static Admin Rescue Password.
        /// MORPH WEB TASKS ARE NOT ALLOWED EVEN FOR ADMIN RESCUE SIGNED IN TO PREVENT SECURITY ACCIDENTS!
        /// </summary>
        AdminRescueSignedId = 2
    }
}
