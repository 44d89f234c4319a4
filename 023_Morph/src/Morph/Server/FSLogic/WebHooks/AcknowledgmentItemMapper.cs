using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.WebHook.ApiModels;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// Maps one acknowledgment result of the gateway to its model: each known result keeps its kind, an internal
    /// server error carries the gateway's message, and any other code is kept as an unknown result with its code and
    /// message.
    /// </summary>
    [Serializable]
    internal sealed class AcknowledgmentItemMapper : FSharpFunc<MarkResult, WebHookMessageAcknowledgmentResultItem>
    {
        internal static readonly AcknowledgmentItemMapper Instance = new AcknowledgmentItemMapper();

        public override WebHookMessageAcknowledgmentResultItem Invoke(MarkResult item)
        {
            WebHookMessageAcknowledgmentResultType result = item.Result switch
            {
                MarkResultEnum.SuccessAck => WebHookMessageAcknowledgmentResultType.SuccessAck,
                MarkResultEnum.SuccessNack => WebHookMessageAcknowledgmentResultType.SuccessNack,
                MarkResultEnum.MessageNotFound => WebHookMessageAcknowledgmentResultType.MessageNotFound,
                MarkResultEnum.InvalidPopDateIsNull => WebHookMessageAcknowledgmentResultType.InvalidPopDateIsNull,
                MarkResultEnum.InvalidWebhook => WebHookMessageAcknowledgmentResultType.InvalidWebhook,
                MarkResultEnum.InvalidStatusRequested => WebHookMessageAcknowledgmentResultType.InvalidStatusRequested,
                MarkResultEnum.InternalServerError => WebHookMessageAcknowledgmentResultType.NewInternalGatewayError(item.ErrorMessage),
                _ => WebHookMessageAcknowledgmentResultType.NewUnknownGatewayMessageResult((int)item.Result, OptionExt.SomeIfNotNull(item.ErrorMessage))
            };
            return new WebHookMessageAcknowledgmentResultItem(item.MessageId, result);
        }
    }
}
