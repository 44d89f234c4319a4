/*
 * Abstract base for gateway push trigger filters; declares no members.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class GatewayPushFilterBaseDto : TriggerFilterBaseDto;
