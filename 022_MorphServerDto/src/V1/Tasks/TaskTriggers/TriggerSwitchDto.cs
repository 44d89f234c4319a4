/*
 * On/off state of a trigger, with Disabled as the zero default.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    public enum TriggerSwitchDto
    {
        Disabled = 0,
        Enabled = 1
    }
}
