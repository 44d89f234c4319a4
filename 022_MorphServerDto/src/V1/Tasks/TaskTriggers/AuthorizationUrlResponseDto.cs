/*
 * Response holding an authorization URL, which may be null.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class AuthorizationUrlResponseDto
{
    public string? AuthorizationUrl { get; set; }
}
