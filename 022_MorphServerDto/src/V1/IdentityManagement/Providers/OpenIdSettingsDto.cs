/*
 * Read view of an OpenID provider. It holds the authority URL, graph type and PKCE method as plain
 * strings, and the client id with a masked secret. It also holds the redirect host, optional port
 * and path, SSL flag, last use, last error and active sessions.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class OpenIdSettingsDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsEnabled { get; set; }
    public string AuthorityUrl { get; set; }
    public string GraphType { get; set; }
    public string PkceMethod { get; set; }
    public string ClientId { get; set; }
    public string ClientSecretMask { get; set; }
    public string RedirectHost { get; set; }
    public int? RedirectPort { get; set; }
    public string? RedirectRelativeUrl { get; set; }
    public bool RedirectUseSSL { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    public string? LastError { get; set; }

    public int ActiveSessionsCount { get; set; }
}
