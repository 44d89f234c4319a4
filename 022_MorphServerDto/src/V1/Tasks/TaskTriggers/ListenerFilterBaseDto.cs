/*
 * Abstract base shared by listener trigger filters; declares no members.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class ListenerFilterBaseDto : TriggerFilterBaseDto
{
}
