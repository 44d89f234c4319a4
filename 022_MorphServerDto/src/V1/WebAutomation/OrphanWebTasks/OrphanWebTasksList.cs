/*
 * Lists orphan web task endpoints; Values starts as an empty array rather than null.
 */
namespace Morph.Server.Dto.V1.WebAutomation.OrphanWebTasks;

public class OrphanWebTasksList
{
    public OrphanWebTaskEndpointDto[] Values { get; set; } = new OrphanWebTaskEndpointDto[0];
}
