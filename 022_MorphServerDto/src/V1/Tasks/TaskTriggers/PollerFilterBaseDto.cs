/*
 * Abstract base for poller trigger filters; declares no members.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class PollerFilterBaseDto : TriggerFilterBaseDto;
