/*
 * Maps exceptions thrown by web-hook API calls to GatewayWebSyncError values and hands out
 * per-request interaction loggers. Derived sync clients open a logger around each call and, on
 * failure, pass the exception, the caller's token and the validation and parameter mappers to
 * TranslateApiSyncError2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Microsoft.FSharp.Core;


using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;

using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Interfaces;

using App.Connectors;


namespace Morph.Server.FSLogic.WebHooks.Executors
{
  [Serializable]
  public abstract class SyncClientBase
  {
    internal IEventBusPipe eventPipe;
    /// <summary>
    /// Returns a SyncErrorMapping.InteractionLogger tied to this client and the preamble; the sync
    /// clients open one per request inside a using block.
    /// </summary>
    public IInteractionLogger StartLogging(string preamble)
    {
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      return new SyncErrorMapping.InteractionLogger(this, preamble);
    }
    public GatewayWebSyncError TranslateApiSyncError2(Exception ex, FSharpFunc<ValidationErrorDto, GatewaySyncValidationErrorBase> validationErrorMapper, FSharpOption<FSharpFunc<ParameterErrorDto,GatewaySyncValidationErrorBase>> parametersErrorMapper, CancellationToken cancellationToken)
    {
      // A null FSharpOption is F# None, so when no parameter mapper is supplied, the shared
      // SyncErrorMapping.ParameterErrorMapper instance is used.
      FSharpFunc<ParameterErrorDto, GatewaySyncValidationErrorBase> paramErrorMapper =
        parametersErrorMapper == null ?
          SyncErrorMapping.ParameterErrorMapper.Instance :
          parametersErrorMapper.Value;

      switch (ex)
      {
        // When the caller's own token is cancelled, the exception is rethrown rather than
        // reported. Any other OperationCanceledException is treated as a gateway timeout.
        case OperationCanceledException _ when cancellationToken.IsCancellationRequested:
          throw ex;
        case OperationCanceledException _:
          return GatewayWebSyncError.NewUnreachable(new GatewayUnreachableError(new[] { "Gateway request timeout reached" }));
        case ValidationException vEx:
          IEnumerable<GatewaySyncValidationErrorBase> validatonErrors = new SyncErrorMapping.MappedValidationErrors(validationErrorMapper, paramErrorMapper, vEx);
          GatewaySyncValidationErrorBase[] validationErrorsArray = validatonErrors.ToArray();
          // If the mappers produce no entries, the validation exception's message is reported as a
          // generic error instead.
          if (validationErrorsArray.Length == 0)
          {
            return GatewayWebSyncError.NewGenericError(new GatewayGenericSyncError(new[] { vEx.Message }));
          }
          else
          {
            // The first message of the first mapped error becomes the headline, and the full array
            // is attached.
            return GatewayWebSyncError.NewValidation(validationErrorsArray[0].errorMessage[0], validationErrorsArray);
          }
        case NotFoundException nfEx:
          return GatewayWebSyncError.NewNotFound(new GatewayGenericSyncError(new[] { nfEx.Message }));
        case HttpApiException ex2:
          return GatewayWebSyncError.NewGenericError(new GatewayGenericSyncError(new[] { ex2.Message }));
        // Any exception type not matched above is reported as unreachable, using its own message.
        default:
          return GatewayWebSyncError.NewUnreachable(new GatewayUnreachableError(new[] { ex.Message }));
      }
    }
  }

}
