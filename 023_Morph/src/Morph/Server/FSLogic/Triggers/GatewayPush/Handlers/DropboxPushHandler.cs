/*
 * Converts Dropbox trigger settings between four forms: the API DTO, the shared
 * GatewayPushTriggerData union, a JSON Patch sent through the webhook client, and the stored
 * DropboxGatewayPushConfiguration. Incoming DTOs and stored configurations are both mapped into
 * the union case. That case then drives both the remote patch and the rebuilt configuration. Null
 * extension lists become empty arrays on the way in, so later steps can read their length.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;

namespace Morph.Server.FSLogic.Triggers.GatewayPush.Handlers
{
    [Serializable]
    public class DropboxPushHandler : GatewayPushTypeHandlerBase<DropboxTriggerConfigDto, DropboxGatewayPushConfiguration>
    {
        public override GatewayPushTriggerData MapFromDtoTyped(DropboxTriggerConfigDto dto)
        {
            // The path becomes an option here; ConfigureAsync turns it back into a string for the
            // patch.
            var watchFolder = OptionExt.SomeIfNotNullOrEmptyString(dto.Path);
            var includeSubfolders = dto.IncludeSubfolders;
            // A null list becomes empty so that BuildSyncedConfigTyped can read its Length.
            var extensions = dto.Extensions ?? Array.Empty<string>();
            return GatewayPushTriggerData.NewDropbox(new DropboxPushTriggerData(watchFolder, includeSubfolders, extensions));
        }

        public override Task<WebHookResponseDto> ConfigureAsync(GatewayPushTriggerData data, IWebHookClient client, string webhookId, CancellationToken ct)
        {
            // Checking the case first turns any other union case into this message rather than a
            // cast failure.
            if (data is not GatewayPushTriggerData.Dropbox) throw new Exception("Mismatched trigger data for DropboxPushHandler");

            var trigger = (GatewayPushTriggerData.Dropbox)data;
            var d = trigger.item;

            // Each Replace overwrites the whole remote field, so an empty extensions array clears
            // the list rather than leaving it as it was.
            var patchDoc = new JsonPatchDocument<DropboxTriggerConfigDto>()
                .Replace(_ => _.Path, OptionExt.NoneAsEmptyString(d.watchFolder))
                .Replace(_ => _.IncludeSubfolders, d.includeSubfolders)
                .Replace(_ => _.Extensions, d.extensions);

            return client.Configure(webhookId, patchDoc, ct);
        }

        public override GatewayPushTriggerData ConvertConfigTyped(DropboxGatewayPushConfiguration config)
        {
            // When fpt is null the trigger gets an empty array.
            var extensions = config.filter.fileExtensions.fpt;
            var trigger = new DropboxPushTriggerData(
                config.watchFolder, 
                config.filter.includeSubfolders,
                extensions != null ? extensions.Value : Array.Empty<string>());

            return GatewayPushTriggerData.NewDropbox(trigger);
        }

        public override GatewayPushConfiguration BuildSyncedConfigTyped(GatewayPushTrigger trigger, DropboxGatewayPushConfiguration config, GatewayReference gatewayRef)
        {
            if (trigger.fqs is not GatewayPushTriggerData.Dropbox) throw new Exception("Mismatched trigger data for DropboxPushHandler");

            var dropbox = (GatewayPushTriggerData.Dropbox)trigger.fqs;
            var d = dropbox.item;

            // The id, notes and document version are carried over from the old configuration,
            // while the switch comes from fqu. The filter flag is true only for a non-empty list,
            // so {".csv"} gives true and {} gives false.
            return new DropboxGatewayPushConfiguration(
                config.id,
                trigger.fqu ? TriggerSwitch.Enabled : TriggerSwitch.Disabled,
                config.notes,
                new DropboxGatewayPushFilter(d.includeSubfolders, new FilterStringArrayValue(d.extensions, d.extensions.Length > 0)),
                config.documentVersion,
                gatewayRef,
                d.watchFolder);
        }
    }
}
