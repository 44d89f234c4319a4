/*
 * Translates between Dropbox gateway push trigger configurations and their API DTOs, in both
 * directions. A create request yields a new configuration under a fresh composite id owned by the
 * task. An update request rebuilds the configuration from the original, keeping its id and gateway
 * reference and taking everything else from the DTO. The outbound mapping fills the read DTO from
 * the configuration and the trigger's runtime data, whose authorization state is converted by
 * GatewayPushAuthorizationDtoMapper. ToUpdateRequestDto produces a DTO that ToModel(original, dto)
 * accepts back.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public static class GatewayDropboxPushTriggerDtoMapper
    {
        /// <summary>
        /// Create a new model from a create DTO
        /// </summary>
        public static TriggerSourceConfiguration ToModel(Guid taskId, CreateDropboxPushTriggerDto dto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));

            // The task id is wrapped as a job owner and a new composite id is generated from it,
            // so each call yields a different trigger id under the same task.
            var owner = TriggerOwner.NewJob(taskId);
            var compositeId = CompositeTriggerSourceId.GenerateNew(owner);

            // Only the notes come from the create DTO. The trigger starts disabled, with a filter
            // that excludes subfolders and has no extension values, no gateway reference and no
            // watch folder, so these can only be filled in through a later update.
            var model = new DropboxGatewayPushConfiguration(
                id: compositeId,
                @switch: TriggerSwitchDtoMapper.ToModel(TriggerSwitchDto.Disabled),
                notes: OptionExt.SomeIfNotNullOrEmptyString(dto.Notes),
                filter: new DropboxGatewayPushFilter(false, FilterStringArrayValue.None()),
                documentVersion: DocumentVersion.GenerateNew(),
                gatewayReference: GatewayReference.None(),
                watchFolder: FSharpOption<string>.None);

            return model;
        }
        
        /// <summary>
        /// Update existing model from an update DTO
        /// </summary>
        public static TriggerSourceConfiguration ToModel(TriggerSourceConfiguration originalConfiguration, UpdateDropboxPushTriggerDto dto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));

            // The pattern both checks the subtype and binds originalDropbox, which is needed to
            // carry over the gateway reference that the update DTO does not supply.
            if (originalConfiguration is not DropboxGatewayPushConfiguration originalDropbox)
                throw new ArgumentException("originalConfiguration must be of type GatewayPushConfiguration", nameof(originalConfiguration));

            // Id and gateway reference are copied from the original, while switch, notes, filter
            // and watch folder are taken from the DTO rather than merged. Notes and watch folder
            // go through different OptionExt helpers (null-or-empty versus null-or-whitespace),
            // and a fresh document version is generated on every update.
            var updatedConfig = new DropboxGatewayPushConfiguration(
                id: originalConfiguration.Id, 
                @switch: TriggerSwitchDtoMapper.ToModel(dto.Switch),
                notes: OptionExt.SomeIfNotNullOrEmptyString(dto.Notes), 
                filter: ToFilterModel(dto.Filter),
                documentVersion: DocumentVersion.GenerateNew(),
                gatewayReference: originalDropbox.GatewayReference,
                watchFolder: OptionExt.SomeIfNotNullOrWhiteSpace(dto.WatchFolder));

            return updatedConfig;
        }

        /// <summary>
        /// The extension list is delegated to FilterFieldDataDtoMapper and the subfolder flag is
        /// copied as is; a null filter throws rather than producing a null DTO.
        /// </summary>
        private static DropboxGatewayPushFilterDto ToFilterDto(DropboxGatewayPushFilter model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));
            
            var filterDto = new DropboxGatewayPushFilterDto
            {
                FileExtensions = FilterFieldDataDtoMapper.ToDto(model.FileExtensions),
                IncludeSubfolders = model.IncludeSubfolders
            };

            return filterDto;
        }

        /// <summary>
        /// This is the inverse of ToFilterDto. Because ToModel(original, dto) calls it
        /// unconditionally, an update DTO without a filter fails with ArgumentNullException.
        /// </summary>
        private static DropboxGatewayPushFilter ToFilterModel(DropboxGatewayPushFilterDto filter)
        {
            if (filter is null)
                throw new ArgumentNullException(nameof(filter));
            
            var filterModel = new DropboxGatewayPushFilter(
                filter.IncludeSubfolders,
                FilterFieldDataDtoMapper.ToModel(filter.FileExtensions));

            return filterModel;
        }
        
        /// <summary>
        /// Create DTO from model
        /// </summary>
        public static DropboxPushTriggerDto ToDto(TriggerSegmentDto segments, DropboxGatewayPushConfiguration configuration, TriggerDataModel triggerDataModel)
        {
            if (configuration is null)
                throw new ArgumentNullException(nameof(configuration));

            if (triggerDataModel is null)
                throw new ArgumentNullException(nameof(triggerDataModel));

            // Filter is filled only when segments has the Filter flag set: segments containing
            // Filter yields a populated filter, and segments without it leaves Filter null. All
            // other fields are always set, and both Status and Authorization are derived from
            // triggerDataModel.
            var dto = new DropboxPushTriggerDto
            {
                Filter = (segments & TriggerSegmentDto.Filter) != 0 
                    ? ToFilterDto(configuration.Filter) 
                    : null,
                Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
                Description = configuration.Description,
                Notes = configuration.Notes.AsNullableString(),
                TriggerId = configuration.Id.AsString(),
                Status = TriggerStatusDtoMapper.ToGatewayPushTriggerStatusDto(triggerDataModel),
                
                // Dropbox-specific properties
                WatchFolder = configuration.WatchFolder.AsNullableString(),
                
                // Authorization information
                Authorization = GatewayPushAuthorizationDtoMapper.ToAuthorizationDto(
                    GatewayPushAuthorizationDtoMapper.ExtractAuthorizationState(triggerDataModel))
            };
            
            return dto;
        }
        
        /// <summary>
        /// Create update request DTO from existing configuration
        /// </summary>
        public static UpdateDropboxPushTriggerDto ToUpdateRequestDto(DropboxGatewayPushConfiguration configuration)
        {
            if (configuration is null)
                throw new ArgumentNullException(nameof(configuration));

            // Unlike ToDto, the filter is always included whatever the segments. Id and
            // description are absent because the update path takes the id and gateway reference
            // from the original configuration.
            var dto = new UpdateDropboxPushTriggerDto
            {
                Filter = ToFilterDto(configuration.Filter),
                Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
                Notes = configuration.Notes.AsNullableString(),
                
                // Dropbox-specific properties
                WatchFolder = configuration.WatchFolder.AsNullableString()
            };
            
            return dto;
        }
    }
}
