/*
 * SignalR notification payload listing the endpoint document patches applied within one space.
 */
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;

namespace Morph.Server.Dto.SignalR.Notifications;

public sealed class ODataEndpointsMassPatchedNotification
{	
	public string SpaceName { get; set; }
	
	public DocumentPatch[] Items { get; set; }
}
