/*
 * Translates between SharePoint list gateway push trigger configurations and their API DTOs.
 * Creation builds a disabled configuration under a new composite id owned by the task, taking only
 * the notes from the request. Updates rebuild from the original configuration, keeping its id,
 * gateway reference and site URL, and take switch, notes, partition id and partition name from the
 * DTO. The filter has no fields, so it is created empty on every path. Authorization and status in
 * the read DTO come from the trigger's runtime data through the shared mappers.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointListPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public static class GatewaySharePointListPushTriggerDtoMapper
    {
        /// <summary>
        /// Create a new model from a create DTO
        /// </summary>
        public static TriggerSourceConfiguration ToModel(Guid taskId, CreateSharePointListPushTriggerDto dto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));

            // A new composite id is generated on each call, scoped to the task through a job
            // owner.
            var owner = TriggerOwner.NewJob(taskId);
            var compositeId = CompositeTriggerSourceId.GenerateNew(owner);

            // Site URL, partition id and partition name all start as None and the gateway
            // reference is empty, so a freshly created trigger has no target list until it is
            // updated.
            var model = new SharePointListGatewayPushConfiguration(
                id: compositeId,
                @switch: TriggerSwitchDtoMapper.ToModel(TriggerSwitchDto.Disabled),
                notes: OptionExt.SomeIfNotNullOrEmptyString(dto.Notes),
                filter: new SharePointListGatewayPushFilter(),
                documentVersion: DocumentVersion.GenerateNew(),
                gatewayReference: GatewayReference.None(),
                siteUrl: FSharpOption<string>.None,
                partitionId: FSharpOption<string>.None,
                partitionName: FSharpOption<string>.None);

            return model;
        }
        
        /// <summary>
        /// Update existing model from an update DTO
        /// </summary>
        public static TriggerSourceConfiguration ToModel(TriggerSourceConfiguration originalConfiguration, UpdateSharePointListPushTriggerDto dto)
        {
            if (dto is null)
                throw new ArgumentNullException(nameof(dto));

            // The binding originalSharePoint supplies the gateway reference and the site URL,
            // neither of which the update DTO carries.
            if (originalConfiguration is not SharePointListGatewayPushConfiguration originalSharePoint)
                throw new ArgumentException("originalConfiguration must be of type SharePointListGatewayPushConfiguration", nameof(originalConfiguration));

            // The filter is rebuilt empty rather than read from dto.Filter, so whatever the DTO
            // holds there has no effect. Partition fields go through the whitespace-checking
            // helper, while notes use the empty-checking one, and each update gets a new document
            // version.
            var updatedConfig = new SharePointListGatewayPushConfiguration(
                id: originalConfiguration.Id, 
                @switch: TriggerSwitchDtoMapper.ToModel(dto.Switch),
                notes: OptionExt.SomeIfNotNullOrEmptyString(dto.Notes), 
                filter: new SharePointListGatewayPushFilter(),
                documentVersion: DocumentVersion.GenerateNew(),
                gatewayReference: originalSharePoint.GatewayReference,
                siteUrl: originalSharePoint.SiteUrl,
                partitionId: OptionExt.SomeIfNotNullOrWhiteSpace(dto.PartitionId),
                partitionName: OptionExt.SomeIfNotNullOrWhiteSpace(dto.PartitionName));

            return updatedConfig;
        }

        /// <summary>
        /// The filter DTO has no fields to fill, so the model is only checked for null and is
        /// otherwise ignored.
        /// </summary>
        private static SharePointListGatewayPushFilterDto ToFilterDto(SharePointListGatewayPushFilter model)
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));
            
            var filterDto = new SharePointListGatewayPushFilterDto();

            return filterDto;
        }
        
        /// <summary>
        /// Create DTO from model
        /// </summary>
        public static SharePointListPushTriggerDto ToDto(TriggerSegmentDto segments, SharePointListGatewayPushConfiguration configuration, TriggerDataModel triggerDataModel)
        {
            if (configuration is null)
                throw new ArgumentNullException(nameof(configuration));

            if (triggerDataModel is null)
                throw new ArgumentNullException(nameof(triggerDataModel));

            // As in the Dropbox mapper, Filter is set only when segments includes the Filter flag
            // and is null otherwise. SiteUrl is exposed here even though the update path always
            // keeps the original value.
            var dto = new SharePointListPushTriggerDto
            {
                Filter = (segments & TriggerSegmentDto.Filter) != 0 
                    ? ToFilterDto(configuration.Filter) 
                    : null,
                
                // Base properties
                Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
                Description = configuration.Description,
                Notes = configuration.Notes.AsNullableString(),
                TriggerId = configuration.Id.AsString(),
                
                // Status
                Status = TriggerStatusDtoMapper.ToGatewayPushTriggerStatusDto(triggerDataModel),
                
                // SharePoint-specific properties
                SiteUrl = configuration.SiteUrl.AsNullableString(),
                PartitionId = configuration.PartitionId.AsNullableString(),
                PartitionName = configuration.PartitionName.AsNullableString(),
                
                // Authorization information
                Authorization = GatewayPushAuthorizationDtoMapper.ToAuthorizationDto(
                    GatewayPushAuthorizationDtoMapper.ExtractAuthorizationState(triggerDataModel))
            };
            
            return dto;
        }
        
        /// <summary>
        /// Create update request DTO from existing configuration
        /// </summary>
        public static UpdateSharePointListPushTriggerDto ToUpdateRequestDto(SharePointListGatewayPushConfiguration configuration)
        {
            if (configuration is null)
                throw new ArgumentNullException(nameof(configuration));

            // SiteUrl and Description are left out because ToModel(original, dto) keeps the
            // original site URL and id. The filter is always included, although the update path
            // ignores its content.
            var dto = new UpdateSharePointListPushTriggerDto
            {
                Filter = ToFilterDto(configuration.Filter),
                
                // Base properties
                Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
                Notes = configuration.Notes.AsNullableString(),
                
                // SharePoint-specific properties
                PartitionId = configuration.PartitionId.AsNullableString(),
                PartitionName = configuration.PartitionName.AsNullableString()
            };
            
            return dto;
        }
    }
}
