/*
 * Empty abstract base class; it declares no members.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class TriggerFilterBaseDto
{

}
