/*
 * Declares an async lookup of the trigger information mapped to a webhook id.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces;

public interface ITriggerWebhookMappingService
{
    Task<TriggerWebhookInfo> GetTriggerInfoForWebhook(string webhookId);
}
