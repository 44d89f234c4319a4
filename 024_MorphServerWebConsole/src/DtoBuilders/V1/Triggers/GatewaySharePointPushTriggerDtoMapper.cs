/*
 * Converts SharePoint gateway push triggers between request and response DTOs and
 * SharePointGatewayPushConfiguration models. On create it builds a fresh configuration with a new
 * id and version, a disabled switch and a default filter, and it leaves the gateway, site URL,
 * partition and watch folder values empty. On update it keeps the original id, gateway reference
 * and site URL and takes everything else from the request. ToDto and ToUpdateRequestDto map in the
 * other direction, and private filter helpers convert the filter both ways.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

public static class GatewaySharePointPushTriggerDtoMapper
{
    /// <summary>
    /// Only Notes is read from the request. The trigger always starts disabled, with none of its
    /// gateway or SharePoint location values set.
    /// </summary>
    public static TriggerSourceConfiguration ToModel(Guid taskId, CreateSharePointPushTriggerDto dto)
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));
        return new SharePointGatewayPushConfiguration(
            CompositeTriggerSourceId.GenerateNew(
                TriggerOwner.NewJob(taskId)),
            TriggerSwitchDtoMapper.ToModel(TriggerSwitchDto.Disabled),
            dto.Notes.SomeIfNotNullOrEmptyString(),
            new SharePointGatewayPushFilter(
                false,
                FilterStringArrayValue.None()), // default filter
            DocumentVersion.GenerateNew(),
            GatewayReference.None(),
            Microsoft.FSharp.Core.FSharpOption<string>.None,
            Microsoft.FSharp.Core.FSharpOption<string>.None,
            Microsoft.FSharp.Core.FSharpOption<string>.None,
            Microsoft.FSharp.Core.FSharpOption<string>.None
        );
    }
    
    public static TriggerSourceConfiguration ToModel(
        TriggerSourceConfiguration originalConfiguration,
        UpdateSharePointPushTriggerDto dto)
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));
        
        // The as-cast yields null both for a null original and for another configuration type, so
        // either case ends up as an ArgumentException.
        var sharePointConfig = originalConfiguration as SharePointGatewayPushConfiguration;
        if (sharePointConfig is null)
            throw new ArgumentException("originalConfiguration must be of type SharePointGatewayPushConfiguration", nameof(originalConfiguration));

        // A new DocumentVersion is stamped on every update. The gateway reference and site URL
        // come from the stored configuration, so the request cannot change them. A null dto.Filter
        // throws ArgumentNullException inside ToFilterModel.
        return new SharePointGatewayPushConfiguration(
            originalConfiguration.Id,
            TriggerSwitchDtoMapper.ToModel(dto.Switch),
            dto.Notes.SomeIfNotNullOrEmptyString(),
            ToFilterModel(dto.Filter),
            DocumentVersion.GenerateNew(),
            sharePointConfig.GatewayReference,
            sharePointConfig.SiteUrl,
            dto.PartitionId.SomeIfNotNullOrWhiteSpace(),
            dto.PartitionName.SomeIfNotNullOrWhiteSpace(),
            dto.WatchFolder.SomeIfNotNullOrWhiteSpace()
        );
    }

    /// <summary>
    /// Filter model to DTO, used by both ToDto and ToUpdateRequestDto.
    /// </summary>
    private static SharePointGatewayPushFilterDto ToFilterDto(SharePointGatewayPushFilter model)
    {
        if (model is null) throw new ArgumentNullException(nameof(model));
        return new SharePointGatewayPushFilterDto
        {
            FileExtensions = FilterFieldDataDtoMapper.ToDto(model.FileExtensions),
            IncludeSubfolders = model.IncludeSubfolders,
        };
    }

    /// <summary>
    /// Filter DTO to model. The request's IncludeSubfolders and file extensions replace the stored
    /// filter entirely.
    /// </summary>
    private static SharePointGatewayPushFilter ToFilterModel(SharePointGatewayPushFilterDto filter)
    {
        if (filter is null) throw new ArgumentNullException(nameof(filter));
        return new SharePointGatewayPushFilter(
            filter.IncludeSubfolders,
            FilterFieldDataDtoMapper.ToModel(filter.FileExtensions));
    }

    /// <summary>
    /// Builds the response DTO. Status and Authorization come from the runtime data model, and
    /// every other field comes from the stored configuration.
    /// </summary>
    public static SharePointPushTriggerDto ToDto(
        TriggerSegmentDto segments,
        SharePointGatewayPushConfiguration configuration,
        TriggerDataModel triggerDataModel)
    {
        if (configuration is null) throw new ArgumentNullException(nameof(configuration));
        if (triggerDataModel is null) throw new ArgumentNullException(nameof(triggerDataModel));
        
        // Filter is filled only when segments has the Filter bit set. For example,
        // TriggerSegmentDto.None leaves Filter null while all other fields are still filled.
        var sharePointPush = new SharePointPushTriggerDto
        {
            SiteUrl = configuration.SiteUrl.AsNullableString(),
            Filter = (segments & TriggerSegmentDto.Filter) != TriggerSegmentDto.None
                ? ToFilterDto(configuration.Filter)
                : null,
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Description = configuration.Description,
            Notes = configuration.Notes.AsNullableString(),
            TriggerId = configuration.Id.AsString(),
            Status = triggerDataModel.ToGatewayPushTriggerStatusDto(),
            PartitionId = configuration.PartitionId.AsNullableString(),
            PartitionName = configuration.PartitionName.AsNullableString(),
            WatchFolder = configuration.WatchFolder.AsNullableString(),
            Authorization = triggerDataModel.ExtractAuthorizationState().ToAuthorizationDto()
        };

        return sharePointPush;
    }
    
    /// <summary>
    /// Carries exactly the fields that the update ToModel reads from its DTO. SiteUrl and the
    /// gateway reference are absent because an update copies them from the original. Filter is
    /// always filled here, whatever segments a caller of ToDto would pass.
    /// </summary>
    public static UpdateSharePointPushTriggerDto ToUpdateRequestDto(SharePointGatewayPushConfiguration configuration)
    {
        if (configuration is null) throw new ArgumentNullException(nameof(configuration));
        return new UpdateSharePointPushTriggerDto
        {
            Filter = ToFilterDto(configuration.Filter),
            Switch = TriggerSwitchDtoMapper.ToDto(configuration.Switch),
            Notes = configuration.Notes.AsNullableString(),
            PartitionId = configuration.PartitionId.AsNullableString(),
            PartitionName = configuration.PartitionName.AsNullableString(),
            WatchFolder = configuration.WatchFolder.AsNullableString(),
        };
    }
}
