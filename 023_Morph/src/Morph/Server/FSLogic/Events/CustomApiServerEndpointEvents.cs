using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A user action on a custom API endpoint of a space: the space, the endpoint and the rebuilt module; the journal
    /// records it with the endpoint (without a request method) as its source.
    /// </summary>
    [Serializable]
    public abstract class CustomApiServerEndpointEventBase : EventBaseWithContext, IHasServerSpace
    {
        protected CustomApiServerEndpointEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, ApiServerEndpoint endpoint, ApiServerModule apiServerModule)
            : base(eventName, "events", initiatorContext)
        {
            this.Space = space ?? throw new ArgumentNullException(nameof(space));
            this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            this.ApiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
        }

        public IServerSpace Space { get; }

        public ApiServerEndpoint Endpoint { get; }

        public ApiServerModule ApiServerModule { get; }

        public override EventSourceType EventSource => EventSourceType.NewAPIEndpoint(null, this.Endpoint.Definition);
    }

    /// <summary>
    /// A custom API endpoint was created in a space: the endpoint and the rebuilt module.
    /// </summary>
    [Serializable]
    public class CustomApiServerEndpointCreated : CustomApiServerEndpointEventBase
    {
        public CustomApiServerEndpointCreated(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ApiServerEndpoint endpoint,
            ApiServerModule apiServerModule)
            : base(nameof(CustomApiServerEndpointCreated), initiatorContext, space, endpoint, apiServerModule)
        {
        }
    }

    /// <summary>
    /// A custom API endpoint was changed: the endpoint as it is now, its definition before, and the rebuilt module.
    /// </summary>
    [Serializable]
    public class CustomApiServerEndpointUpdated : CustomApiServerEndpointEventBase
    {
        public CustomApiServerEndpointUpdated(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ApiServerEndpoint endpoint,
            ApiServerEndpointDefinition prevDefinition,
            ApiServerModule apiServerModule)
            : base(nameof(CustomApiServerEndpointUpdated), initiatorContext, space, endpoint, apiServerModule)
        {
            this.PrevDefinition = prevDefinition ?? throw new ArgumentNullException(nameof(prevDefinition));
        }

        public ApiServerEndpointDefinition PrevDefinition { get; }
    }

    /// <summary>
    /// A custom API endpoint was deleted: the endpoint as it was, and the rebuilt module.
    /// </summary>
    [Serializable]
    public class CustomApiServerEndpointDeleted : CustomApiServerEndpointEventBase
    {
        public CustomApiServerEndpointDeleted(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ApiServerEndpoint endpoint,
            ApiServerModule apiServerModule)
            : base(nameof(CustomApiServerEndpointDeleted), initiatorContext, space, endpoint, apiServerModule)
        {
        }
    }

    /// <summary>
    /// An OData endpoint was created in a space: the endpoint and the rebuilt module.
    /// </summary>
    [Serializable]
    public class ODataEndpointCreated : EventBaseWithInitiator
    {
        public ODataEndpointCreated(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ODataServerEndpoint endpoint,
            ApiServerModule apiServerModule)
            : base(initiatorContext)
        {
            this.Space = space ?? throw new ArgumentNullException(nameof(space));
            this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            this.ApiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
        }

        public IServerSpace Space { get; }

        public ODataServerEndpoint Endpoint { get; }

        public ApiServerModule ApiServerModule { get; }
    }

    /// <summary>
    /// An OData endpoint was changed: the endpoint as it is now, its definition before, and the rebuilt module.
    /// </summary>
    [Serializable]
    public class ODataEndpointUpdated : EventBaseWithInitiator
    {
        public ODataEndpointUpdated(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ODataServerEndpoint endpoint,
            ODataEndpointDefinition prevDefinition,
            ApiServerModule apiServerModule)
            : base(initiatorContext)
        {
            this.Space = space ?? throw new ArgumentNullException(nameof(space));
            this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            this.PrevDefinition = prevDefinition ?? throw new ArgumentNullException(nameof(prevDefinition));
            this.ApiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
        }

        public IServerSpace Space { get; }

        public ODataServerEndpoint Endpoint { get; }

        public ODataEndpointDefinition PrevDefinition { get; }

        public ApiServerModule ApiServerModule { get; }
    }

    /// <summary>
    /// An OData endpoint was deleted: the endpoint as it was, and the rebuilt module.
    /// </summary>
    [Serializable]
    public class ODataEndpointDeleted : EventBaseWithInitiator
    {
        public ODataEndpointDeleted(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ODataServerEndpoint endpoint,
            ApiServerModule apiServerModule)
            : base(initiatorContext)
        {
            this.Space = space ?? throw new ArgumentNullException(nameof(space));
            this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            this.ApiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
        }

        public IServerSpace Space { get; }

        public ODataServerEndpoint Endpoint { get; }

        public ApiServerModule ApiServerModule { get; }
    }
}
