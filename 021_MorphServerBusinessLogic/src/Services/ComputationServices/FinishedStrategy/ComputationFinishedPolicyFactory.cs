/*
 * Builds the optional strategy that runs after a catalog-item computation finishes. When a
 * replaceable computation id is given, it resolves a DismissLinkedComputationFinishedStrategy from
 * the service provider, runs that strategy's InitAsync checks against the catalog entity and
 * returns the strategy wrapped in an option. With no id, or through None, the result is an empty
 * option and nothing runs after completion.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Interfaces;
using Morph.FSContracts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy
{
    public class ComputationFinishedPolicyFactory : IComputationFinishedPolicyFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public ComputationFinishedPolicyFactory
        (
            IServiceProvider serviceProvider
        )
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<FSharpOption<IComputationFinishedStrategy>> MaybeCreateReplaceStrategy(CatalogEntity catalogEntity, FSharpOption<string> replaceableComputationId)
        {
            if (catalogEntity == null)
                throw new ArgumentNullException(nameof(catalogEntity));

            if (replaceableComputationId.IsSome())
            {
                // Resolved from the container, so whether each call gets a new instance depends on
                // how the type is registered.
                var strategy = _serviceProvider.GetRequiredService<DismissLinkedComputationFinishedStrategy>();
                // Init runs before the strategy is handed out, so a replace request aimed at a
                // running computation or at another catalog item's computation throws here instead
                // of after the run.
                await strategy.InitAsync(replaceableComputationId.Value, catalogEntity);
                return OptionExt.SomeIfNotNull<IComputationFinishedStrategy>(strategy);
            }

            return FSharpOption<IComputationFinishedStrategy>.None;
        }

        public Task<FSharpOption<IComputationFinishedStrategy>> None()
        {
            return Task.FromResult(FSharpOption<IComputationFinishedStrategy>.None);
        }
    }
}
