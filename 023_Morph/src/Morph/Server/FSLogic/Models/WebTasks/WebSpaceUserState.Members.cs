using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The record's constructor and properties.
    /// </summary>
    public partial class WebSpaceUserState
    {
        public WebSpaceUserState(bool isSuspended, FSharpOption<string> suspensionReason, bool isBlockedByDomain)
        {
            this.isSuspended = isSuspended;
            this.suspensionReason = suspensionReason;
            this.isBlockedByDomain = isBlockedByDomain;
        }

        public bool IsSuspended => this.isSuspended;

        public FSharpOption<string> SuspensionReason => this.suspensionReason;

        public bool IsBlockedByDomain => this.isBlockedByDomain;
    }
}
