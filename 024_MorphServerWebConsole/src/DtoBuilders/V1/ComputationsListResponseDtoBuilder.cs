using System;
using System.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
  /// <summary>
  ///   Computations list response builder
  /// </summary>
  public static class ComputationsListResponseDtoBuilder
  {
    /// <summary>
    ///   Converts native <see cref="Computation" /> to DTO <see cref="ComputationsListResponseDto" />.
    /// </summary>
    /// <param name="computations">Computations</param>
    /// <param name="retryingStateSupported">Running state distinguishing flag for some DB versions</param>
    /// <param name="extendedMode">If true - with statuses and warnings extension</param>
    /// <returns>DTO <see cref="Computation" /> objects</returns>
    public static ComputationsListResponseDto ToDto(Computation[] computations, bool retryingStateSupported, bool extendedMode)
    {
      // A null array throws, while an empty array yields a response with an empty Values array.
      if (computations == null)
        throw new ArgumentNullException(nameof(computations));

      if (extendedMode)
      {
        var v4 = new ComputationsListResponseDto();

        // Extended mode adds statuses, warnings and parameters to each item; the items are built
        // immediately by ToArray below.
        var extendedItems = computations.Select(x => ComputationExtendedItemDtoBuilder.ToDto(x, retryingStateSupported));
        var items         = extendedItems.ToArray();

        v4.Values = items;

        return v4;
      }
      else
      {
        var v4 = new ComputationsListResponseDto();

        // Non-extended mode leaves out statuses, warnings and parameters, but still carries their
        // total counts from the base fields.
        var computationItemDtos = computations.Select(x => ComputationItemDtoBuilder.ToDto(x, retryingStateSupported));
        var items               = computationItemDtos.ToArray();

        v4.Values = items;

        return v4;
      }
    }
  }
}
