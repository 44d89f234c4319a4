using System;
using Morph.Server.FSLogic.Models.UserPermissions;


namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Execution identity for Web Spaces: serializable representation of the user acting in the space.
    /// </summary>
    [Serializable]
    public partial class WebSpaceUserIdentity
    {
        // ReSharper disable InconsistentNaming
        internal string webSpaceUserId;
        /// <summary>
        /// This is the e-mail of the user acting in the web space.
        /// </summary>
        internal string email;
        // ReSharper restore InconsistentNaming
    }
}
