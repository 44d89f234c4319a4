using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Interfaces;
using System;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    /// <summary>
    /// The factory's construction: the service provider and the two evaluators its fields hold (the IoC
    /// registration of 021 builds it from the container).
    /// </summary>
    public partial class InitiatorContextFactory
    {
        public InitiatorContextFactory(IServiceProvider serviceProvider, IRequestInitiatorTypeEvaluator requestInitiatorTypeBuilder, IClientDetailsEvaluator clientDetailsEvaluator)
        {
            this.serviceProvider = serviceProvider;
            this.requestInitiatorTypeBuilder = requestInitiatorTypeBuilder;
            this.clientDetailsEvaluator = clientDetailsEvaluator;
        }

        /// <summary>
        /// The identities service is taken from the provider on each call, not at construction, as the
        /// field the factory keeps is the provider itself.
        /// </summary>
        internal IEvaluatedUserIdentitiesService evaluatedUserIdentitiesService() =>
            this.serviceProvider.GetRequiredService<IEvaluatedUserIdentitiesService>();
    }
}
