/*
 * Processing states of a webhook endpoint, each with a fixed numeric value.
 */
namespace Morph.Server.Dto.V1.Admin.WebHookGateway;

public enum WebHookEndpointProcessingStateEnum
{
	NotBound  = 0,
	Paused    = 1,
	TaskUnavailable = 2,
	Idle      = 3,
	Running   = 4,
	Stuck     = 5
}
