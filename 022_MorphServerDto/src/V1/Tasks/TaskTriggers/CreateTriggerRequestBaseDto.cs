/*
 * Root of the trigger request types: optional notes and a trigger switch.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class CreateTriggerRequestBaseDto
{
    public string? Notes { get; set; }

    public TriggerSwitchDto? Switch { get; set; }
}
