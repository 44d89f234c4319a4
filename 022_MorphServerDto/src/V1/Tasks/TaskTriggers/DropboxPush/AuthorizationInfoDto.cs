/*
 * Records who granted an authorization and, optionally, when. A null time is left out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

public class AuthorizationInfoDto
{
	[JsonProperty("authorizedBy")]
	public string AuthorizedBy { get; set; }

	[JsonProperty("authorizedOn", NullValueHandling = NullValueHandling.Ignore)]
	public DateTime? AuthorizedOn { get; set; }
}
