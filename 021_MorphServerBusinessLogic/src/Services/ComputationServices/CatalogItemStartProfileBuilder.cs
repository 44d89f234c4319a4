/*
 * Builds a start profile for a request that already carries its catalog entity. The shared
 * profile-building steps in the base class use the four injected services, and this subclass only
 * supplies the target entity.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model.CompressedData;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    public class CatalogItemStartProfileBuilder : CatalogItemStartProfileBuilderBase<CatalogStartOptions.StartItem>
    {
        public CatalogItemStartProfileBuilder(
            IFilePathMapper filePathMapper,
            ISpaceCatalogService spaceCatalogService,
            IResultValidatorFactory resultValidatorFactory,
            IComputationFinishedPolicyFactory computationFinishedPolicyFactory
        ) : base(filePathMapper, spaceCatalogService, resultValidatorFactory, computationFinishedPolicyFactory)
        {
        }

        /// <summary>
        /// Returns an already completed task with the entity taken straight from the options. It
        /// does no lookup and uses neither the space nor the cancellation token, and a null entity
        /// passes through unchanged.
        /// </summary>
        protected override Task<CatalogEntity?> GetTargetEntityAsync(IServerSpace serverSpace, CatalogStartOptions.StartItem catalogStartOptions, CancellationToken cancellationToken)
        {
            // No dirty tricks here.
            return Task.FromResult<CatalogEntity?>(catalogStartOptions.CatalogEntity);
        }
    }
}
