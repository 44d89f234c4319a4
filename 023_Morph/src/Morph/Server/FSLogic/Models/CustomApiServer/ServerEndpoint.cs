/*
 * Generic base for endpoints keyed by TId; subclasses supply the four abstract getters.
 */
using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Represents an endpoint definition and configuration
    /// </summary>
    [Serializable]
    public abstract class ServerEndpoint<TId, TDefinition, TConfiguration>
    {
        public abstract TId EndpointId { get; }
        public abstract TDefinition Definition { get; }
        public abstract bool IsEnabled { get; }
        public abstract TConfiguration Configuration { get; }
        internal CustomRouteParseResult customRouteParseResult;
        /// <summary>
        /// Nothing in this base ties this field to the abstract Configuration getter; a subclass
        /// decides whether the getter returns it.
        /// </summary>
        internal TConfiguration configuration;
    }
}
