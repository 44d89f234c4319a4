/*
 * Maps a gateway's webhook status report onto a GatewayPushAuthorizationState and checks that
 * authorization details are present before reporting a push as authorized. mapAuthorization
 * switches on the status; only CreatedAndAuthorized requires both email and date, and a missing
 * one becomes a GatewayError. The other branches attach whatever authorization info can be built
 * as an optional value, alongside the gateway's error text. CreateAuthorizationInfo validates and
 * names the webhook type in its error text, TryCreateAuthorizationInfo keeps only the success
 * case, and GetErrorDescription substitutes a default sentence when the gateway sent no message.
 */
#pragma warning disable 1591
#nullable enable
using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Triggers
{
  namespace GatewayPush
  {
    [global::Microsoft.FSharp.Core.AutoOpen]
    public static class GatewayPushHelpers
    {
      /// <summary>
      /// Email is checked first, so when both email and date are missing the error mentions only
      /// the email.
      /// </summary>
      internal static global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo, string> CreateAuthorizationInfo(string webhookTypeName, string email, DateTime? authDate)
      {
        // A whitespace-only email counts as missing, the same as null or empty.
        if (string.IsNullOrWhiteSpace(email))
        {
          return FSharpResult<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo, string>.NewError(string.Format("Gateway returned null/empty email for authorized {0} webhook", webhookTypeName));
        }

        if (!authDate.HasValue)
        {
          return FSharpResult<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo, string>.NewError(string.Format("Gateway returned null authorization date for authorized {0} webhook", webhookTypeName));
        }

        return FSharpResult<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo, string>.NewOk(new global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo(email, authDate.Value));
      }

      /// <summary>
      /// Discards the error text: any validation failure becomes None (null), so callers cannot
      /// tell which field was missing.
      /// </summary>
      internal static global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo> TryCreateAuthorizationInfo(string webhookTypeName, string email, DateTime? authDate)
      {
        FSharpResult<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo, string> result = CreateAuthorizationInfo(webhookTypeName, email, authDate);
        if (result.IsOk)
        {
          return global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo>.Some(result.ResultValue);
        }

        return null;
      }

      /// <summary>
      /// The Unit parameter is not read; a whitespace-only message counts as absent and is replaced
      /// by the default sentence.
      /// </summary>
      internal static string GetErrorDescription(global::Morph.WebHook.ApiModels.WebHook.WebHookStatusDto webHookStatusDto, global::Microsoft.FSharp.Core.Unit unit)
      {
        if (string.IsNullOrWhiteSpace(webHookStatusDto.ErrorMessage))
        {
          return "The gateway has not provided any description";
        }

        return webHookStatusDto.ErrorMessage;
      }

      /// <summary>
      /// Each of the four parameters is its own curried argument when called from F#.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1 })]
      public static global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState mapAuthorization(string email, DateTime? authDate, string webhookTypeName, global::Morph.WebHook.ApiModels.WebHook.WebHookStatusDto webHookStatusDto)
      {
        global::Morph.WebHook.ApiModels.WebHook.WebHookStatus status = webHookStatusDto.Status;
        switch (status)
        {
          case global::Morph.WebHook.ApiModels.WebHook.WebHookStatus.CreatedAndAuthorized:
            {
              FSharpResult<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo, string> result = CreateAuthorizationInfo(webhookTypeName, email, authDate);
              if (result.IsOk)
              {
                return global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState.NewAuthorized(result.ResultValue);
              }
              // Validation failure here reports the validation message, not the DTO's error, and
              // no authorization info.
              return global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState.NewGatewayError(result.ErrorValue, null);
            }

          case global::Morph.WebHook.ApiModels.WebHook.WebHookStatus.HasNotAuthorized:
            // No email, date or error text is consulted for this status.
            return global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState.NotAuthorized;
          default:
            // ManuallyDeleted maps to AuthorizationFailed, ServerErrored to GatewayError, and any
            // other status to Unknown; each carries the DTO's error description, and info is None
            // when email or date is missing.
            switch (status)
            {
              case global::Morph.WebHook.ApiModels.WebHook.WebHookStatus.ManuallyDeleted:
                {
                  global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo> info = TryCreateAuthorizationInfo(webhookTypeName, email, authDate);
                  return global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState.NewAuthorizationFailed(GetErrorDescription(webHookStatusDto, default), info);
                }
              case global::Morph.WebHook.ApiModels.WebHook.WebHookStatus.ServerErrored:
                {
                  global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo> info = TryCreateAuthorizationInfo(webhookTypeName, email, authDate);
                  return global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState.NewGatewayError(GetErrorDescription(webHookStatusDto, default), info);
                }
              default:
                {
                  global::Microsoft.FSharp.Core.FSharpOption<global::Morph.Server.FSLogic.Models.Triggers.AuthorizationInfo> info = TryCreateAuthorizationInfo(webhookTypeName, email, authDate);
                  // Any status not listed above ends here instead of throwing, so an unexpected
                  // value still produces a state.
                  return global::Morph.Server.FSLogic.Models.Triggers.GatewayPushAuthorizationState.NewUnknown(GetErrorDescription(webHookStatusDto, default), info);
                }
            }

        }

      }

    }

  }
}
#pragma warning restore 1591
