using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Current user state on a Web Space.
    /// </summary>
    [Serializable]
    public partial class WebSpaceUserState
    {
        // ReSharper disable InconsistentNaming
        internal bool isSuspended;
        /// <summary>
        /// This is None when the user is not suspended or no reason was given.
        /// </summary>
        internal FSharpOption<string> suspensionReason;
        /// <summary>
        /// A domain block is tracked apart from a suspension, so a user can be in either state or
        /// both.
        /// </summary>
        internal bool isBlockedByDomain;
        // ReSharper restore InconsistentNaming
    }
}
