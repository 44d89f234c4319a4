/*
 * Replaces an earlier computation with a new one from the same catalog item. InitAsync checks the
 * earlier computation up front and stores nothing. ApplyAsync runs once the new computation has
 * finished: if it succeeded, the earlier computation, whose id the new computation carries, is
 * cancelled or dismissed in the new computation's space under a system-module initiator context.
 * If the new run did not succeed, the earlier computation is left as it is.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy
{
    public sealed class DismissLinkedComputationFinishedStrategy : IComputationFinishedStrategy
    {
        private readonly IComputationsManagementService _computationsManagementService;
        private readonly ISpacesService _spacesService;
        private readonly IComputationsCollection _computationsCollection;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public DismissLinkedComputationFinishedStrategy
        (
          IComputationsManagementService computationsManagementService,
          ISpacesService spacesService,
          IComputationsCollection computationsCollection,
          IInitiatorContextFactory initiatorContextFactory
        )
        {
          _computationsManagementService = computationsManagementService;
          _spacesService = spacesService;
          _computationsCollection = computationsCollection;
          _initiatorContextFactory = initiatorContextFactory;
        }

        public Task InitAsync(string replaceableComputationId, CatalogEntity catalogEntity)
        {
            if (replaceableComputationId == null)
                throw new ArgumentNullException(nameof(replaceableComputationId));

            // An id that is not in the collection passes with no error, so init only rejects a
            // computation it can actually find.
            if (_computationsCollection.TryGet(replaceableComputationId, out var replaceableComputation))
            {
                if(replaceableComputation.ComputationState.IsRunning)
                    throw new Exception("Replaceable computation is still running.");

                // Only catalog-sourced computations can be replaced, and only by a run of the same
                // catalog entity; any other source type is rejected.
                if (replaceableComputation.RunSessionSourceType is RunSessionSourceType.Catalog sourceType)
                {
                    if(sourceType.id != catalogEntity.Id)
                        throw new Exception("Replaceable computation belongs to another catalog item");
                }
                else
                {
                    throw new Exception("Wrong computation type");
                }
            }

            return Task.CompletedTask;
        }

        public async Task ApplyAsync(Computation computation)
        {
            // ApplyAsync reads the id from the computation itself, not from InitAsync, so the
            // computation must carry it.
            if (computation.ReplaceableComputationId.IsNone())
                throw new Exception("There is no ReplaceableComputationId in computation");

            // The space is resolved before the state check, so a missing space throws even when
            // the computation failed and nothing would be dismissed.
            var spaceOption = _spacesService.TryGetSpace(computation.SpaceName);
            if (spaceOption.IsNone())
                throw new Exception("Space '" + computation.SpaceName + "' not found.");

            // Only a successful run dismisses the earlier computation; failed or other final
            // states keep it, so the user keeps a result either way.
            if (computation.ComputationState is ComputationState.Success)
            {
                // ReSharper disable once PossibleInvalidOperationException
                await _computationsManagementService.CancelOrDismissComputationAsync(
                _initiatorContextFactory.ForSystemModule<DismissLinkedComputationFinishedStrategy>(),
                spaceOption.Value, 
                computation.ReplaceableComputationId.Value);
            }
        }
    }
}
