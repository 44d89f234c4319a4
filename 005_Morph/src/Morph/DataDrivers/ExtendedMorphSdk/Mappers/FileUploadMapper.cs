/*
 * Maps file-upload data between DTOs and model objects. ToDto sends the consumer's target type as
 * its enum name. FromDto rebuilds an upload context with its slots and their files in dictionaries
 * keyed by id, and the single-file overload copies the same fields as the inner loop.
 */
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk.Mappers;

public static class FileUploadMapper
{
    public static UploadConsumerDefinitionDto ToDto(UploadConsumerDefinition consumer) => new()
    {
        TargetType = consumer.TargetType.ToString(),
        TaskId = consumer.TaskId,
        WebSpaceId = consumer.WebSpaceId,
        WebTaskId = consumer.WebTaskId,
        CatalogEntityId = consumer.CatalogEntityId
    };

    public static FileUploadContext FromDto(FileUploadContextDto dto)
    {
        var ctx = new FileUploadContext
        {
            Id = dto.Id,
            ExpiresAt = dto.ExpiresAt?.AsOptionalUtc(),
            Status = dto.Status,
        };
        // A null slot list gives a context with no slots.
        foreach (var slot in dto.Slots ?? [])
        {
            var s = new FileUploadSlot()
            {
                Id = slot.Id,
                Name = slot.Name,
                ParameterName = slot.ParameterName,
                MinFileCount = slot.MinFileCount,
                MaxFileCount = slot.MaxFileCount,
                MaxFileSizeKB = slot.MaxFileSizeKB,
                AllowedExtensions = slot.AllowedExtensions
            };
            foreach (var file in slot.Files)
                s.Files[file.Id] = new UploadedFile
                {
                    Id = file.Id,
                    OriginalFileName = file.OriginalFileName,
                    OriginalExtension = file.OriginalExtension,
                    ContentType = file.ContentType,
                    EstimatedSize = file.EstimatedSize
                };
            // Slots are keyed by id in the same way, so with duplicate slot ids the last one wins.
            ctx.Slots[slot.Id] = s;
        }

        return ctx;
    }

    public static UploadedFile FromDto(UploadedFileDto arg)
        => new()
        {
            Id = arg.Id,
            OriginalFileName = arg.OriginalFileName,
            OriginalExtension = arg.OriginalExtension,
            ContentType = arg.ContentType,
            EstimatedSize = arg.EstimatedSize
        };
}
