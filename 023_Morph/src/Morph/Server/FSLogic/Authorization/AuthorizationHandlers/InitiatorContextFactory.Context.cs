using System;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    public partial class InitiatorContextFactory
    {
        public InitiatorContextFactory(IServiceProvider serviceProvider, IRequestInitiatorTypeEvaluator requestInitiatorTypeBuilder, IClientDetailsEvaluator clientDetailsEvaluator)
        {
            this.serviceProvider = serviceProvider;
            this.requestInitiatorTypeBuilder = requestInitiatorTypeBuilder;
            this.clientDetailsEvaluator = clientDetailsEvaluator;
        }

        /// <summary>
        /// The evaluated identities, taken from the service provider each time they are needed.
        /// </summary>
        internal IEvaluatedUserIdentitiesService evaluatedUserIdentitiesService() =>
            (IEvaluatedUserIdentitiesService)this.serviceProvider.GetService(typeof(IEvaluatedUserIdentitiesService));
    }
}
