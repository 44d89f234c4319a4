using System;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// A web task to be stored in a web space (the columns of a webTask row that the store does not make
    /// itself: the web space, the settings, the project and the last sync).
    /// </summary>
    [Serializable]
    public sealed class CreateWebTaskDbRequest
    {
        public CreateWebTaskDbRequest(WebSpaceId webSpaceId, WebTaskConfiguration configuration, WebTaskProject project, SyncDetails syncDetails)
        {
            this.WebSpaceId = webSpaceId;
            this.Configuration = configuration;
            this.Project = project;
            this.SyncDetails = syncDetails;
        }

        public WebSpaceId WebSpaceId { get; }
        public WebTaskConfiguration Configuration { get; }
        public WebTaskProject Project { get; }
        public SyncDetails SyncDetails { get; }
    }

    /// <summary>New settings and project of a stored web task.</summary>
    [Serializable]
    public sealed class UpdateWebTaskDbRequest
    {
        public UpdateWebTaskDbRequest(WebSpaceId webSpaceId, WebTaskId webTaskId, WebTaskConfiguration configuration, WebTaskProject project)
        {
            this.WebSpaceId = webSpaceId;
            this.WebTaskId = webTaskId;
            this.Configuration = configuration;
            this.Project = project;
        }

        public WebSpaceId WebSpaceId { get; }
        public WebTaskId WebTaskId { get; }
        public WebTaskConfiguration Configuration { get; }
        public WebTaskProject Project { get; }
    }

    /// <summary>A stored web task to be dropped.</summary>
    [Serializable]
    public sealed class DropWebTaskDbRequest
    {
        public DropWebTaskDbRequest(WebSpaceId webSpaceId, WebTaskId webTaskId)
        {
            this.WebSpaceId = webSpaceId;
            this.WebTaskId = webTaskId;
        }

        public WebSpaceId WebSpaceId { get; }
        public WebTaskId WebTaskId { get; }
    }

    /// <summary>The outcome of the last sync of a stored web task.</summary>
    [Serializable]
    public sealed class UpdateWebTaskSyncDbRequest
    {
        public UpdateWebTaskSyncDbRequest(WebSpaceId webSpaceId, WebTaskId webTaskId, SyncDetails syncDetails)
        {
            this.WebSpaceId = webSpaceId;
            this.WebTaskId = webTaskId;
            this.SyncDetails = syncDetails;
        }

        public WebSpaceId WebSpaceId { get; }
        public WebTaskId WebTaskId { get; }
        public SyncDetails SyncDetails { get; }
    }
}
