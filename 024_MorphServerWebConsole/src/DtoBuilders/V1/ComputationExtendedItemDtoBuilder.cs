/*
 * Builds the extended computation DTO. It starts from the shared base mapping and then adds the
 * computation's recent statuses, recent warnings and serialized parameters as arrays.
 */
using System.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.Dto.V1.Tasks.Parameters;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
  /// <summary>
  ///   Single computation item builder
  /// </summary>
  public static class ComputationExtendedItemDtoBuilder
  {
    /// <summary>
    ///   Converts native <see cref="Computation" /> to DTO <see cref="ComputationExtendedItemDto" />.
    ///   Extended mode - with statuses and warnings
    /// </summary>
    /// <param name="computation">Computation</param>
    /// <param name="retryingStateSupported">Running state distinguishing flag for some DB versions</param>
    /// <returns>DTO <see cref="Computation" /> objects</returns>
    public static ComputationExtendedItemDto ToDto(Computation computation, bool retryingStateSupported)
    {
      // The shared generic builder fills state, identity, timestamps and total counts, so this
      // method only adds the extended collections.
      var result = ComputationItemDtoBuilder.ToBaseDto<ComputationExtendedItemDto>(computation, retryingStateSupported);

      // Only the recent statuses are listed here; the TotalStatuses count set by the base builder
      // is carried alongside them.
      result.Statuses = computation.GetRecentStatuses().Select(x => new StatusesCollectionItemDto
                                                                    {
                                                                      Message = x.StatusText,
                                                                      Timestamp = x.Timestamp
                                                                    }).ToArray();

      // A warning without a location gets an empty Location string instead of null.
      result.Warnings = computation.GetRecentWarnings().Select(x => new WarningsCollectionItemDto
                                                                    {
                                                                      Message = x.Warning.Message,
                                                                      Location = x.Warning.Location?.Description ?? string.Empty,
                                                                      Timestamp = x.Timestamp
                                                                    }).ToArray();

      // Each parameter is copied as its name and value pair.
      result.Parameters = computation.Parameters.Select(x => new SerializedParameterDto(x.Name, x.Value)).ToArray();

      return result;
    }
  }
}
