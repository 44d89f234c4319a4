/*
 * Converts webhook validation errors into gateway sync validation errors through an F# function
 * object, so F# code can map them with one shared instance.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels;
using System;
using System.Linq;

namespace AuthorizationStateMachines
{
  internal static class GatewaySyncSupport
  {
    [Serializable]
    internal sealed class ValidationErrorMapper : FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase>
    {
      internal ValidationErrorMapper()
      {
      }

      public override GatewaySyncValidationErrorBase Invoke(ValidationErrorDto dto)
      {
        string field = dto.Field;
        // Only a null Field is rejected, with an ArgumentException naming the dto parameter;
        // otherwise the error messages are copied into an array.
        if (field == null)
          throw new ArgumentException("mapValidationError: Field is empty string", "dto");
        return new GatewayWebTaskValidationError(dto.ErrorsMessages.ToArray(), dto.Field);
      }

      /// <summary>
      /// The mapper has no fields, so this single instance can serve every caller.
      /// </summary>
      internal static readonly GatewaySyncSupport.ValidationErrorMapper Instance = new GatewaySyncSupport.ValidationErrorMapper();
    }
  }
}
