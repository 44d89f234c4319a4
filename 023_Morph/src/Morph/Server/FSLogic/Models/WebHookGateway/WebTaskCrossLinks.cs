using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Convenience container that holds all cross-links a web task has to other objects.
    /// </summary>
    [Serializable]
    public class WebTaskCrossLinks
    {
        // ReSharper disable InconsistentNaming
        internal WebTaskId webTaskId;
        /// <summary>
        /// These are other web tasks from the same project, and may be empty.
        /// </summary>
        internal WebTaskEntity[] sameProject;
        // ReSharper restore InconsistentNaming

        public WebTaskEntity[] SameProject => sameProject;
    }
}
