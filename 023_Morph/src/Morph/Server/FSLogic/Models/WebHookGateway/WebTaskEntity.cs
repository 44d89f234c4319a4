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
    }
}
