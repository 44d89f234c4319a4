using System;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Services;

public partial class TriggerWebhookMappingService
{
    public TriggerWebhookMappingService(ISpacesService spacesService, ISpaceTasksService spaceTasksService, IGlobalWebhookRegistry globalRegistry)
    {
        this.spacesService = spacesService;
        this.spaceTasksService = spaceTasksService;
        this.globalRegistry = globalRegistry;
    }

    /// <summary>
    /// Follows the webhook to the space it is registered for, the task whose gateway push trigger holds it
    /// and the trigger the coordinator keeps for it; where a link is missing the webhook is orphaned, with
    /// the reason.
    /// </summary>
    public async Task<TriggerWebhookInfo> GetTriggerInfoForWebhook(string webhookId)
    {
        var entry = globalRegistry.GetWebhookEntry(webhookId);
        if (entry == null)
        {
            return Orphaned($"Webhook '{webhookId}' is not registered");
        }

        var space = spacesService.TryGetSpace(entry.Value.SpaceName);
        if (space == null)
        {
            return Orphaned($"Space '{entry.Value.SpaceName}' of webhook '{webhookId}' was not found");
        }

        foreach (var job in spaceTasksService.GetTasksOrEmptyArray(space.Value))
        {
            var trigger = job.GetAllTriggers().OfType<GatewayPushConfiguration>()
                .FirstOrDefault(t => string.Equals(t.GatewayReference.WebhookId, webhookId, StringComparison.Ordinal));
            if (trigger == null)
            {
                continue;
            }

            var model = await spaceTasksService.GetComposedServerTaskFeature(space.Value).TriggersCoordinator.TryGet(trigger.Id);
            return model == null
                ? Orphaned($"Trigger of webhook '{webhookId}' is not running in space '{space.Value.Name}'")
                : TriggerWebhookInfo.NewFullyConfigured(new TriggerWebhookTarget(model.Value, space.Value, job));
        }

        return Orphaned($"No task in space '{space.Value.Name}' has a trigger of webhook '{webhookId}'");
    }

    private static TriggerWebhookInfo Orphaned(string error) => TriggerWebhookInfo.NewOrphanedWebhook(new OrphanedWebhookError(error));
}
