/*
 * An external web task id, with an optional external name.
 */
namespace Morph.Server.Dto.V1.WebAutomation.OrphanWebTasks;

public sealed class OrphanWebTaskEndpointDto
{
    public string ExternalWebTaskId { get; set; } = null!;
    public string? ExternalName { get; set; }
}
