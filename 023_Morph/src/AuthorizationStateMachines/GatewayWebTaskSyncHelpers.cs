/*
 * Supplies F# function objects that convert gateway web-service DTOs into domain models. One
 * converts a task response into a GatewayWebTask tied to a fixed web space. The other converts a
 * validation-error DTO into a field-level validation error.
 */
#pragma warning disable 1591

namespace AuthorizationStateMachines
{
  using System;
  using System.Diagnostics;
  using System.Linq;
  using Microsoft.FSharp.Core;
  using Morph.Server.FSLogic.Models.WebTasks;
  using Morph.Server.FSLogic.WebHooks;
  using Morph.WebHook.ApiModels;
  using Morph.WebHook.ApiModels.WebTask;

  internal static class GatewayWebTaskSyncHelpers
  {
    [Serializable]
    internal sealed class WebTaskResponseToModelMapper : FSharpFunc<WebTaskResponse, GatewayWebTask>
    {
      /// <summary>
      /// Captured at construction and passed unchanged to every conversion, so all tasks mapped by
      /// one instance belong to this web space.
      /// </summary>
      public GatewayWebSpaceFqn gatewayWebSpaceFqn;

      [DebuggerNonUserCode]
      internal WebTaskResponseToModelMapper(GatewayWebSpaceFqn gatewayWebSpaceFqn)
      {
        this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
      }

      public override GatewayWebTask Invoke(WebTaskResponse dto)
      {
        return GatewayWebTaskDtoMapper.ToModelFromWebTaskResponseDto(this.gatewayWebSpaceFqn, dto);
      }
    }

    [Serializable]
    internal sealed class ValidationErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
    {
      internal static readonly ValidationErrorMapper Instance = new ValidationErrorMapper();

      [DebuggerNonUserCode]
      internal ValidationErrorMapper()
      {
      }

      public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto)
      {
        // A null Field stops the conversion with ArgumentException; otherwise the error messages
        // are copied into a new array.
        if (dto.Field == null)
        {
          throw new ArgumentException("mapValidationError: Field is empty string", nameof (dto));
        }
        return new GatewayWebTaskValidationError(dto.ErrorsMessages.ToArray(), dto.Field);
      }
    }
  }
}
