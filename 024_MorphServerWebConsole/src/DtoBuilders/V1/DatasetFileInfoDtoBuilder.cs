using Morph.DataDrivers.Hibc;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.Dto.V1.Projects;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

/// <summary>
/// Builds <see cref="EditorInfoDto"/> from dataset file metadata (<see cref="ODataFileMetadata"/>).
/// Uses the file system timestamp and the logical modification time from the metadata header when present.
/// </summary>
public static class DatasetFileInfoDtoBuilder
{
    /// <summary>
    /// Maps dataset file metadata to <see cref="EditorInfoDto"/>. Returns <c>null</c> when
    /// <paramref name="meta"/> is <c>null</c>. When metadata failed to verify, only the file last-write
    /// time is set and <see cref="EditorInfoDto.ErrorText"/> is populated.
    /// </summary>
    public static EditorInfoDto? ToDto(ODataFileMetadata? meta)
    {
        if (meta == null)
        {
            return null;
        }

        DatasetFileMetadata? datasetMeta = meta.DatasetMeta;

        // With no dataset header, only the file timestamp is available, so EditedBy and ErrorText
        // stay null.
        if (datasetMeta == null)
        {
            return new EditorInfoDto
            {
                LastEdited = meta.FileLastWriteUtc
            };
        }

        // An invalid signature means the header's author and time are not used, so only the file
        // timestamp is shown alongside the error.
        if (meta.DatasetMeta!.Status == DatasetFileMetadata.SignatureStatus.Invalid)
        {
            return new EditorInfoDto
            {
                ErrorText = "Dataset metadata signature is invalid",
                LastEdited = meta.FileLastWriteUtc
            };
        }

        var rv = new EditorInfoDto();

        rv.EditedBy = string.IsNullOrWhiteSpace(datasetMeta.CreatorAccount)
            ? null
            : datasetMeta.CreatorAccount;

        // If the header time is missing or not in round-trip "o" format, the file last-write time
        // is used instead.
        DateTime? metaTime = ParseUtc(datasetMeta.ModifiedDateUtc);
        rv.LastEdited = metaTime ?? meta.FileLastWriteUtc;

        return rv;
    }

    private static DateTime? ParseUtc(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return null;
        }

        if (DateTime.TryParseExact(
                s,
                "o",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind,
                out var dt))
        {
            return dt;
        }

        return null;
    }
}
