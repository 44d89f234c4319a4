/*
 * Result metadata holding an optional child result id.
 */
namespace Morph.Server.Dto.V1.Results;

public sealed class ResultMetadataDto
{
    public string? ChildResultId { get; set; }
}
