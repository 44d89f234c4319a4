/*
 * Asynchronously builds a catalog environment DTO for the calling initiator from a server space
 * and its aggregated feature state, with cancellation support.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public interface ICatalogEnvironmentDtoBuilder
{
    Task<CatalogEnvironmentDto> ToDto(InitiatorContext initiatorContext, IServerSpace space, AggregatedSpaceFeaturesState aggregatedSpaceFeaturesState, CancellationToken cancellationToken);
}
