/*
 * Two flags on the current connection: local origin and HTTPS use.
 */
namespace Morph.Server.Dto.V1.UserMe;

public sealed class UserMeCurrentHttpConnectionDto
{
    public bool IsLocalRequest { get; set; }

    public bool IsHttps { get; set; }
}
