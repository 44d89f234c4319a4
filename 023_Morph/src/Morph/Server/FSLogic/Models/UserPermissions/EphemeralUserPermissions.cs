using System;
using System.Linq;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// The permissions a user holds for the current sign-in only (not stored with the account).
    /// The handlers read them as flags: the web administration (IsServerWebAdmin) and
    /// the sign-in through the administrator rescue login, the server monitor's (IsAdminRescueSignedIn: the admin checks demand it of
    /// an administrator where the rescue login is required, and the elevation of a user to web administrator).
    /// </summary>
    [Serializable]
    public sealed class EphemeralUserPermissions
    {
        public EphemeralUserPermissions(EphemeralUserPermission[] permissions)
        {
            this.Permissions = permissions ?? Array.Empty<EphemeralUserPermission>();
        }

        public EphemeralUserPermission[] Permissions { get; }

        /// <summary>Elevated to server web administrator.</summary>
        public bool IsServerWebAdmin => this.Permissions.Contains(EphemeralUserPermission.ServerWebAdmin);

        /// <summary>Signed in through the administrator rescue login.</summary>
        public bool IsAdminRescueSignedIn => this.Permissions.Contains(EphemeralUserPermission.AdminRescueSignedId);

        /// <summary>
        /// The flag the admin issues rule grants the issue settings by (IssueRequirementRules.IssueEphemeralPermissionCheck.cs: the setting of
        /// them no space role grants): of the sign-in's permissions, the web administration is the one that grants.
        /// </summary>
        internal bool boardsRead => this.IsServerWebAdmin;
    }
}
