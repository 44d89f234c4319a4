/*
 * Converts file-upload data between the server's upload model and the web API's DTOs. Upload
 * consumer definitions map both ways, selected by a "Task", "WebTask" or "CatalogItem" type
 * string. An upload context maps outward only, nesting its slots and each slot's files through the
 * private and public overloads below. Every converter returns null for null input instead of
 * throwing.
 */
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders;

public static class UploadsDtoBuilder
{
    /// <summary>
    /// The consumer is bound to the space passed in, not to any space named in the DTO. An id that
    /// is not a GUID string makes Guid.Parse throw.
    /// </summary>
    public static UploadConsumerDefinition ToModel( this UploadConsumerDefinitionDto dto, IServerSpace currentContextSpace )
    {
        if ( dto == null )
            return null;

        switch ( dto.TargetType )
        {
            case "Task":
                return new UploadConsumerDefinition.Task { Space = currentContextSpace, TaskId = Guid.Parse( dto.TaskId ) };

            // FromModel can emit a "WebTask" DTO, but the same type is rejected when it comes back
            // in a request.
            case "WebTask":
                throw new InvalidOperationException( "WebTask upload consumer can't be specified via WebAPI" );

            case "CatalogItem":
                return new UploadConsumerDefinition.CatalogItem { Space = currentContextSpace, CatalogEntityId = Guid.Parse( dto.CatalogEntityId ) };

            // Matching is case-sensitive, so a target type of "task" ends up here.
            default:
                throw new ArgumentException( "Unknown upload target type: " + dto.TargetType, nameof(dto) );
        }
    }

    public static UploadConsumerDefinitionDto FromModel( UploadConsumerDefinition model )
    {
        if ( model == null )
            return null;

        switch ( model )
        {
            case UploadConsumerDefinition.Task task:
                return new UploadConsumerDefinitionDto { TargetType = "Task", TaskId = task.TaskId.ToString() };

            // A web task is identified by its gateway web space and web task ids rather than by a
            // GUID.
            case UploadConsumerDefinition.WebTask webTask:
                return new UploadConsumerDefinitionDto { TargetType = "WebTask", WebSpaceId = webTask.ExecutionFqn.GatewayWebSpaceId, WebTaskId = webTask.ExecutionFqn.GatewayWebTaskId };

            case UploadConsumerDefinition.CatalogItem catalogItem:
                return new UploadConsumerDefinitionDto { TargetType = "CatalogItem", CatalogEntityId = catalogItem.CatalogEntityId.ToString() };

            default:
                throw new ArgumentException( $"Unknown consumer type: {model.GetType()}", nameof(model) );
        }
    }


    /// <summary>
    /// Each slot entry's Value is converted through the private overload. Slots itself has no null
    /// guard, unlike a slot's Files.
    /// </summary>
    public static FileUploadContextDto ToModel( this FileUploadContext result )
    {
        if ( result == null )
            return null;

        return new FileUploadContextDto
        {
            Id = result.Id,
            ExpiresAt = result.ExpiresAt.ToString( "O" ),
            Status = result.Status.ToString(),
            Slots = result.Slots.Select( s => ToModel( s.Value ) ).ToList()
        };
    }

    /// <summary>
    /// A slot with null Files yields an empty list, but AllowedExtensions gets no such fallback.
    /// </summary>
    private static FileUploadSlotDto ToModel( FileUploadSlot uploadSlot )
    {
        if ( uploadSlot == null )
            return null;

        return new FileUploadSlotDto
        {
            Id = uploadSlot.Id.ToString(),
            Name = uploadSlot.Name,
            ParameterName = uploadSlot.ParameterName,
            Files = uploadSlot.Files?.Select( f => ToModel( f.Value ) ).ToList() ?? new(),
            MinFileCount = uploadSlot.MinFileCount,
            MaxFileCount = uploadSlot.MaxFileCount,
            MaxFileSizeKB = uploadSlot.MaxFileSizeKB,
            AllowedExtensions = uploadSlot.AllowedExtensions.ToList(),
        };
    }

    /// <summary>
    /// The id is copied as is, while slot ids are turned into strings.
    /// </summary>
    public static UploadedFileDto ToModel( this UploadedFile uploadedFile )
    {
        if ( uploadedFile == null )
            return null;

        return new UploadedFileDto
        {
            Id = uploadedFile.Id,
            OriginalFileName = uploadedFile.OriginalFileName,
            OriginalExtension = uploadedFile.OriginalExtension,
            ContentType = uploadedFile.ContentType,
            EstimatedSize = uploadedFile.EstimatedSize
        };
    }
}
