using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Creates the web space of a space on the gateway: its name and slug.
    /// </summary>
    [Serializable]
    public sealed class CreateWebSpace
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal string name;
        internal string slug;
        // ReSharper restore InconsistentNaming

        public CreateWebSpace(string spaceName, string name, string slug)
        {
            this.spaceName = spaceName;
            this.name = name;
            this.slug = slug;
        }

        public string SpaceName => spaceName;
        public string Name => name;
        public string Slug => slug;
    }

    /// <summary>
    /// Changes the web space of a space: the change is made against the web space as the handler loads it, and
    /// gives the new content or the errors that refuse it.
    /// </summary>
    [Serializable]
    public sealed class PatchWebSpace
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal Func<WebSpaceAggregated, FSharpResult<WebSpaceUpdateData, object>> patch;
        // ReSharper restore InconsistentNaming

        public PatchWebSpace(string spaceName, Func<WebSpaceAggregated, FSharpResult<WebSpaceUpdateData, object>> patch)
        {
            this.spaceName = spaceName;
            this.patch = patch;
        }

        public string SpaceName => spaceName;
        public Func<WebSpaceAggregated, FSharpResult<WebSpaceUpdateData, object>> Patch => patch;
    }

    /// <summary>
    /// Creates a web space on the event bus; its result is the web space created.
    /// </summary>
    [Serializable]
    public sealed class CreateWebSpaceAwaitableRequest : AwaitableRequest<WebSpaceAggregated, CreateWebSpace>
    {
        public CreateWebSpaceAwaitableRequest(InitiatorContext initiatorContext, CreateWebSpace request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Changes a web space on the event bus; its result is the web space as changed, or the errors that refused
    /// the change.
    /// </summary>
    [Serializable]
    public sealed class PatchWebSpaceAwaitableRequest : AwaitableRequest<FSharpResult<WebSpaceAggregated, object>, PatchWebSpace>
    {
        public PatchWebSpaceAwaitableRequest(InitiatorContext initiatorContext, PatchWebSpace request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
