using System;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The settings of a web task: its name, description, visibility, parameter bindings and
    /// what it shows on success.
    /// </summary>
    [Serializable]
    public sealed class WebTaskConfiguration
    {
        public WebTaskConfiguration(string name, MessageText description, WebTaskVisibility visibility,
            WebTaskParametersConfiguration parameterBindings, WebTaskSuccessBehaviour successBehaviour)
        {
            this.Name = name;
            this.Description = description;
            this.Visibility = visibility;
            this.ParameterBindings = parameterBindings;
            this.SuccessBehaviour = successBehaviour;
        }

        public string Name { get; }

        public MessageText Description { get; }

        public WebTaskVisibility Visibility { get; }

        public WebTaskParametersConfiguration ParameterBindings { get; }

        public WebTaskSuccessBehaviour SuccessBehaviour { get; }
    }

    /// <summary>
    /// A web task as this server keeps it: its id, settings, project, its last sync with the
    /// gateway and whether its stored signature is valid.
    /// </summary>
    [Serializable]
    public sealed class WebTaskEntity
    {
        public WebTaskEntity(WebTaskId webTaskId, WebTaskConfiguration configuration, WebTaskProject project,
            SyncDetails syncDetails, bool isSignatureValid)
        {
            this.WebTaskId = webTaskId;
            this.Configuration = configuration;
            this.Project = project;
            this.SyncDetails = syncDetails;
            this.isSignatureValid = isSignatureValid;
        }

        public WebTaskId WebTaskId { get; }

        public WebTaskConfiguration Configuration { get; }

        public WebTaskProject Project { get; }

        public SyncDetails SyncDetails { get; }

        // ReSharper disable once InconsistentNaming
        public bool isSignatureValid { get; }

        /// <summary>The last sync as the web task state evaluator reads it (the gateway web task id None while the web task is not published).</summary>
        // ReSharper disable once InconsistentNaming
        internal WebTaskSync webTaskSync => new WebTaskSync(
            string.IsNullOrEmpty((SyncDetails as WebTaskSyncDetails)?.GatewayWebTaskId) ? null : Microsoft.FSharp.Core.FSharpOption<string>.Some(((WebTaskSyncDetails)SyncDetails).GatewayWebTaskId),
            SyncDetails?.SyncDate, SyncDetails?.SyncTag);
    }

    /// <summary>The last sync of a web task with the gateway: the gateway web task, its date and tag.</summary>
    internal sealed class WebTaskSync
    {
        internal WebTaskSync(Microsoft.FSharp.Core.FSharpOption<string> gatewayWebTaskId, Microsoft.FSharp.Core.FSharpOption<DateTime> syncDate, SyncTag syncTag)
        {
            this.gatewayWebTaskId = gatewayWebTaskId;
            this.syncDate = syncDate;
            this.syncTag = syncTag;
        }

        // ReSharper disable InconsistentNaming
        internal Microsoft.FSharp.Core.FSharpOption<string> gatewayWebTaskId { get; }

        internal Microsoft.FSharp.Core.FSharpOption<DateTime> syncDate { get; }

        internal SyncTag syncTag { get; }
        // ReSharper restore InconsistentNaming
    }
}
