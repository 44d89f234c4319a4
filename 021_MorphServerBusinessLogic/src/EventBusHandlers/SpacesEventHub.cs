/*
 * Reloads spaces from the current settings when a license change alters the spaces licensing mode,
 * and ignores every other message.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class SpacesEventHub(
    IMailboxQueue<EventBase> queue,
    IServerLogger directLogger,
    IEventBusService eventBus,
    ISpacesManager spacesManager,
    ISettingsManager settingsManager
) : QueuedSingleEventHandlerBase<EventBase>(queue, directLogger, eventBus)
{
    private readonly ISpacesManager _spacesManager = spacesManager;
    private readonly ISettingsManager _settingsManager = settingsManager;

    public override async Task HandleAsync(EventBase message)
    {
        // Only re-evaluations flagged as a license change are considered; all others fall through
        // with nothing done.
        if (message is ServerLicenseReEvaluatedEvent { Reason.IsLicenseChanged: true } reevaluatedLicenseEvent)
        {
            var curSLM = reevaluatedLicenseEvent.EvaluatedLicense.LicenseValidationResult.LicenseFeatures
                .SpacesLicensingMode;
            var prevSLM = reevaluatedLicenseEvent.PreviousEvaluatedLicense.LicenseValidationResult.LicenseFeatures
                .SpacesLicensingMode;
            // The reload runs when CompareCase between the new and previous SpacesLicensingMode
            // returns false, and it passes the settings manager's current settings.
            if (!curSLM.CompareCase(prevSLM)) await _spacesManager.ReloadFromNewLocationAsync(_settingsManager.CurrentSettings);
        }
    }

    public override Type[] KnownMessageTypes => [typeof(ServerLicenseReEvaluatedEvent)];
}
