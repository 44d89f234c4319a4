/*
 * Chooses the validator that checks a computation's result. A computed-link catalog entity gets a
 * new ComputedLinkValidator, and other catalog types get the shared pass-through validator. A
 * webhook binding whose push action triggers a task gets a GatewayEndpointUsageValidator from the
 * container, set up with the binding's tenant and endpoint. Other bindings get the pass-through
 * validator.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Microsoft.Extensions.DependencyInjection;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators
{
    public class ResultValidatorFactory : IResultValidatorFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public ResultValidatorFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        
        public Task<IResultValidator> CreateValidator(CatalogEntity item)
        {
            switch (item.Type)
            {
                case CatalogEntityType.ComputedLink:
                    return Task.FromResult<IResultValidator>(new ComputedLinkValidator())!;
            }

            return Task.FromResult<IResultValidator>(NoResultValidator.Instance);
        }

        public async Task<IResultValidator> CreateValidator(WebHookEndpointBindingEntity webHookEndpointBindingEntity)
        {
            if (webHookEndpointBindingEntity.OnPushReceivedAction.IsTriggerTask)
            {
                // Taken from the container because the validator depends on the message stats
                // service.
                var validator = _serviceProvider.GetRequiredService<GatewayEndpointUsageValidator>();
                // Initialized before it is returned because Validate throws when the ids were
                // never set.
                await validator.InitializeInstanceAsync(webHookEndpointBindingEntity.TenantId, webHookEndpointBindingEntity.EndpointId);
                return validator;
            }

            return NoResultValidator.Instance;
        }
    }
}
