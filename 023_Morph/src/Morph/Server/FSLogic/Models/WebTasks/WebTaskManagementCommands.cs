using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The binding a user sets for one project parameter of a web task: the parameter's name and where its value
    /// comes from.
    /// </summary>
    [Serializable]
    public sealed class ConfigureParameterBinding
    {
        // ReSharper disable InconsistentNaming
        internal string name;
        internal WebTaskParameterBindingSource bindingSource;
        // ReSharper restore InconsistentNaming

        public ConfigureParameterBinding(string name, WebTaskParameterBindingSource bindingSource)
        {
            this.name = name;
            this.bindingSource = bindingSource;
        }

        public string Name => name;
        public WebTaskParameterBindingSource BindingSource => bindingSource;
    }

    /// <summary>
    /// The project and parameter settings a user sets for a web task: the project path (None when not given),
    /// whether the web form shows the parameters' default values, and the parameter bindings.
    /// </summary>
    [Serializable]
    public sealed class UpdateParametersConfiguration
    {
        // ReSharper disable InconsistentNaming
        internal FSharpOption<string> projectPath;
        internal bool showDefaultParameterValues;
        internal ConfigureParameterBinding[] bindings;
        // ReSharper restore InconsistentNaming

        public UpdateParametersConfiguration(FSharpOption<string> projectPath, bool showDefaultParameterValues,
            ConfigureParameterBinding[] bindings)
        {
            this.projectPath = projectPath;
            this.showDefaultParameterValues = showDefaultParameterValues;
            this.bindings = bindings;
        }

        public FSharpOption<string> ProjectPath => projectPath;
        public bool ShowDefaultParameterValues => showDefaultParameterValues;
        public ConfigureParameterBinding[] Bindings => bindings;
    }

    /// <summary>
    /// The content of a web task a user creates or changes: its name, visibility, description, project and
    /// parameters, and what the web user sees on success.
    /// </summary>
    [Serializable]
    public sealed class WebTaskUpdateData
    {
        // ReSharper disable InconsistentNaming
        internal string name;
        internal WebTaskVisibility visibility;
        internal MessageText description;
        internal UpdateParametersConfiguration parameters;
        internal WebTaskSuccessBehaviour successBehaviour;
        // ReSharper restore InconsistentNaming

        public WebTaskUpdateData(string name, WebTaskVisibility visibility, MessageText description,
            UpdateParametersConfiguration parameters, WebTaskSuccessBehaviour successBehaviour)
        {
            this.name = name;
            this.visibility = visibility;
            this.description = description;
            this.parameters = parameters;
            this.successBehaviour = successBehaviour;
        }

        public string Name => name;
        public WebTaskVisibility Visibility => visibility;
        public MessageText Description => description;
        public UpdateParametersConfiguration Parameters => parameters;
        public WebTaskSuccessBehaviour SuccessBehaviour => successBehaviour;
    }

    /// <summary>Creates a web task in the web space of a space.</summary>
    [Serializable]
    public sealed class CreateWebTask
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal WebTaskUpdateData data;
        // ReSharper restore InconsistentNaming

        public CreateWebTask(string spaceName, WebTaskUpdateData data)
        {
            this.spaceName = spaceName;
            this.data = data;
        }

        public string SpaceName => spaceName;
        public WebTaskUpdateData Data => data;
    }

    /// <summary>
    /// Changes a web task of a space: the change is made against the web task as the handler loads it, and gives
    /// the new content or the errors that refuse it.
    /// </summary>
    [Serializable]
    public sealed class PatchWebTask
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal WebTaskId webTaskId;
        internal Func<WebTaskEntity, FSharpResult<WebTaskUpdateData, object>> patch;
        // ReSharper restore InconsistentNaming

        public PatchWebTask(string spaceName, WebTaskId webTaskId,
            Func<WebTaskEntity, FSharpResult<WebTaskUpdateData, object>> patch)
        {
            this.spaceName = spaceName;
            this.webTaskId = webTaskId;
            this.patch = patch;
        }

        public string SpaceName => spaceName;
        public WebTaskId WebTaskId => webTaskId;
        public Func<WebTaskEntity, FSharpResult<WebTaskUpdateData, object>> Patch => patch;
    }

    /// <summary>Replaces the content of a web task of a space.</summary>
    [Serializable]
    public sealed class UpdateWebTask
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal WebTaskId webTaskId;
        internal WebTaskUpdateData data;
        // ReSharper restore InconsistentNaming

        public UpdateWebTask(string spaceName, WebTaskId webTaskId, WebTaskUpdateData data)
        {
            this.spaceName = spaceName;
            this.webTaskId = webTaskId;
            this.data = data;
        }

        public string SpaceName => spaceName;
        public WebTaskId WebTaskId => webTaskId;
        public WebTaskUpdateData Data => data;
    }

    /// <summary>Deletes a web task of a space.</summary>
    [Serializable]
    public sealed class DeleteWebTask
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal WebTaskId webTaskId;
        // ReSharper restore InconsistentNaming

        public DeleteWebTask(string spaceName, WebTaskId webTaskId)
        {
            this.spaceName = spaceName;
            this.webTaskId = webTaskId;
        }

        public string SpaceName => spaceName;
        public WebTaskId WebTaskId => webTaskId;
    }

    /// <summary>Brings a web task of a space into line with its copy on the gateway.</summary>
    [Serializable]
    public sealed class SyncWebTask
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal WebTaskId webTaskId;
        // ReSharper restore InconsistentNaming

        public SyncWebTask(string spaceName, WebTaskId webTaskId)
        {
            this.spaceName = spaceName;
            this.webTaskId = webTaskId;
        }

        public string SpaceName => spaceName;
        public WebTaskId WebTaskId => webTaskId;
    }

    /// <summary>Removes a gateway endpoint of a space's web space that no web task of the space holds.</summary>
    [Serializable]
    public sealed class DeleteOrphanWebTaskEndpoint
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal string endpointId;
        // ReSharper restore InconsistentNaming

        public DeleteOrphanWebTaskEndpoint(string spaceName, string endpointId)
        {
            this.spaceName = spaceName;
            this.endpointId = endpointId;
        }

        public string SpaceName => spaceName;
        public string EndpointId => endpointId;
    }

    /// <summary>Creates a web task on the event bus; its result is the web task created.</summary>
    [Serializable]
    public sealed class CreateWebTaskAwaitableRequest : AwaitableRequest<WebTaskAggregated, CreateWebTask>
    {
        public CreateWebTaskAwaitableRequest(InitiatorContext initiatorContext, CreateWebTask request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Changes a web task on the event bus; its result is the web task as changed, or the errors that refused the
    /// change.
    /// </summary>
    [Serializable]
    public sealed class PatchWebTaskAwaitableRequest : AwaitableRequest<FSharpResult<WebTaskAggregated, object>, PatchWebTask>
    {
        public PatchWebTaskAwaitableRequest(InitiatorContext initiatorContext, PatchWebTask request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Syncs a web task with the gateway on the event bus; its result is the web task synced.</summary>
    [Serializable]
    public sealed class SyncWebTaskAwaitableRequest : AwaitableRequest<WebTaskAggregated, SyncWebTask>
    {
        public SyncWebTaskAwaitableRequest(InitiatorContext initiatorContext, SyncWebTask request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes a web task on the event bus; its result tells whether it was deleted.</summary>
    [Serializable]
    public sealed class DeleteWebTaskAwaitableRequest : AwaitableRequest<bool, DeleteWebTask>
    {
        public DeleteWebTaskAwaitableRequest(InitiatorContext initiatorContext, DeleteWebTask request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Removes an orphan web task endpoint on the event bus; its result tells whether it was removed.</summary>
    [Serializable]
    public sealed class DeleteOrphanWebTaskEndpointRequest : AwaitableRequest<bool, DeleteOrphanWebTaskEndpoint>
    {
        public DeleteOrphanWebTaskEndpointRequest(InitiatorContext initiatorContext, DeleteOrphanWebTaskEndpoint request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
