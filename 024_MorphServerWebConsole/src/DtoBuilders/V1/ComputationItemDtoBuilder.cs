/*
 * Maps a Computation into a DTO. One generic method fills the fields shared by the plain and
 * extended forms, and the plain form is that result with nothing added.
 */
using System;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
  /// <summary>
  ///   Single computation item builder
  /// </summary>
  public static class ComputationItemDtoBuilder
  {
    /// <summary>
    /// The new() constraint lets one method create either DTO subtype, so the extended builder can
    /// reuse it and then add its own collections.
    /// </summary>
    public static TDto ToBaseDto<TDto>(Computation computation, bool retryingStateSupported)
      where TDto : ComputationItemBaseDto,new()
    {
      // The state mapping also depends on the data tracker and on whether the retrying state is
      // supported.
      var state = ComputationStateDtoBuilder.ToDto(computation.ComputationState, computation.DataTracker, retryingStateSupported);

      // Optional values are flattened here: with no last custom status, StatusText becomes an
      // empty string, and the replaced id and the icon go through AsNullableString. Nested parts
      // are built by their own builders.
      var computationItemBaseDto = new TDto
      {
        State               = state,
        StatusText          = computation.LastCustomStatus.Match(x => x.StatusText, () =>""),
        ComputationId       = computation.ComputationId,
        ReplacedComputationId     = computation.ReplaceableComputationId.AsNullableString(),
        SpaceName           = computation.SpaceName,
        StartTimestamp      = computation.StartTimestamp,
        InitiatorContext    = InitiatorContextDtoBuilder.ToDto(computation.InitiatorContext),
        EventSource         = RunSessionSourceDtoBuilder.ToDto(computation.RunSessionSourceType),
        ProjectDetails      = ProjectDetailsInfoDtoBuilder.ToDto(computation.ProjectDetails),
        Icon                = computation.Icon.AsNullableString(),
        DisplayName         = computation.DisplayName,
        TotalWarnings       = computation.TotalWarningsCount,
        TotalStatuses       = computation.TotalStatusesCount,
        LogicalClock        = computation.LogicalClock
      };
        
      return computationItemBaseDto;
    }
        
    /// <summary>
    ///   Converts native <see cref="Computation" /> to DTO <see cref="ComputationItemDto" />
    ///   Single computation mode - without statuses and warnings
    /// </summary>
    /// <param name="computation">Computation</param>
    /// <param name="retryingStateSupported">Running state distinguishing flag for some DB versions</param>
    /// <returns>DTO <see cref="Computation" /> objects</returns>
    public static ComputationItemDto ToDto(Computation computation, bool retryingStateSupported)
    {
      // The plain form adds no statuses, warnings or parameters to the base DTO.
      return ToBaseDto<ComputationItemDto>(computation, retryingStateSupported);
    }
  }
}
