using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The ids of the web space access entries a batch command acts on.
    /// </summary>
    [Serializable]
    public sealed class BatchAclIds
    {
        public BatchAclIds(string[] ids)
        {
            this.ids = ids ?? Array.Empty<string>();
        }

        // ReSharper disable once InconsistentNaming
        public string[] ids { get; }
    }

    // The batch commands on the access entries of a web space; as with the domain commands, the
    // space is named by webSpaceId, which holds the space name the web console gives.

    [Serializable]
    public sealed class BatchDeleteWebSpaceAcl
    {
        public BatchDeleteWebSpaceAcl(string webSpaceId, BatchAclIds aclIds)
        {
            this.webSpaceId = webSpaceId;
            this.aclIds = aclIds;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public BatchAclIds aclIds { get; }
        // ReSharper restore InconsistentNaming
    }

    [Serializable]
    public sealed class BatchActivateWebSpaceAcl
    {
        public BatchActivateWebSpaceAcl(string webSpaceId, BatchAclIds aclIds)
        {
            this.webSpaceId = webSpaceId;
            this.aclIds = aclIds;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public BatchAclIds aclIds { get; }
        // ReSharper restore InconsistentNaming
    }

    [Serializable]
    public sealed class BatchSuspendWebSpaceAcl
    {
        public BatchSuspendWebSpaceAcl(string webSpaceId, BatchAclIds aclIds, FSharpOption<string> suspensionReason)
        {
            this.webSpaceId = webSpaceId;
            this.aclIds = aclIds;
            this.suspensionReason = suspensionReason;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public BatchAclIds aclIds { get; }

        public FSharpOption<string> suspensionReason { get; }
        // ReSharper restore InconsistentNaming
    }
}
