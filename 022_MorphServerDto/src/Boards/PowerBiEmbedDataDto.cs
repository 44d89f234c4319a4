/*
 * Carries a Power BI embed URL and token for one dashboard, with the token's expiry given both as
 * a UTC time and as a count of seconds.
 */
using System;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Morph.Server.Dto.Boards;

public sealed class PowerBiEmbedDataDto
{	
	[JsonProperty("dashboardId")]
	public Guid DashboardId { get; set; }
	
	[JsonProperty("embedUrl")]
	public string EmbedUrl { get; set; }
	
	[JsonProperty("embedToken")]
	public string EmbedToken { get; set; }
	
	[JsonProperty("expiresAtUtc")]
	public DateTimeOffset ExpiresAtUtc { get; set; }
	
	[JsonProperty("expiresInSeconds")]
	public int ExpiresInSeconds { get; set; }
}
