using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A space's API environment settings were changed: the rebuilt module, and the settings and
    /// endpoints it had before, so the samples and metrics of what went away can be dropped. The journal
    /// records it among the user actions (the environment is no single endpoint: the system as source).
    /// </summary>
    [Serializable]
    public class CustomApiServerEnvironmentChangedEvent : EventBaseWithContext, IHasServerSpace
    {
        public CustomApiServerEnvironmentChangedEvent(
            InitiatorContext initiatorContext,
            IServerSpace space,
            ApiServerModule apiServerModule,
            ApiServerEnvironmentSettings prevEnvironmentSettings,
            ApiServerEndpointsCollection prevEndpoints,
            ODataEndpointsCollection prevODataEndpoints)
            : base(nameof(CustomApiServerEnvironmentChangedEvent), "events", initiatorContext)
        {
            this.Space = space ?? throw new ArgumentNullException(nameof(space));
            this.ApiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
            this.PrevEnvironmentSettings = prevEnvironmentSettings ?? throw new ArgumentNullException(nameof(prevEnvironmentSettings));
            this.PrevEndpoints = prevEndpoints ?? throw new ArgumentNullException(nameof(prevEndpoints));
            this.PrevODataEndpoints = prevODataEndpoints ?? throw new ArgumentNullException(nameof(prevODataEndpoints));
        }

        public IServerSpace Space { get; }

        public ApiServerModule ApiServerModule { get; }

        public ApiServerEnvironmentSettings PrevEnvironmentSettings { get; }

        public ApiServerEndpointsCollection PrevEndpoints { get; }

        public ODataEndpointsCollection PrevODataEndpoints { get; }

        public override EventSourceType EventSource => EventSourceType.SystemDefault();
    }
}
