/*
 * Summary of one configured identity provider: its type, enabled state, last use and error, and
 * whether it may be deleted.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class ConfigurableIdPDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public IdPTypeDto Type { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime? LastUsedAtUtc { get; set; }
    public string? LastError { get; set; }
    public bool CanBeDeleted { get; set; }
}
