using Newtonsoft.Json;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// Response of the Power BI "Dashboards - Get Dashboards" request.
/// </summary>
public sealed class DashboardsListResponseDto
{
    [JsonProperty("value")]
    public DashboardMetadataDto[] Value { get; set; }
}

/// <summary>
/// A Power BI dashboard as the dashboards list returns it.
/// </summary>
public sealed class DashboardMetadataDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("webUrl")]
    public string WebUrl { get; set; }

    [JsonProperty("embedUrl")]
    public string EmbedUrl { get; set; }
}

/// <summary>
/// Body of the dashboard "GenerateToken" request; a view token is asked for.
/// </summary>
public sealed class DashboardViewTokenRequestDto
{
    [JsonProperty("accessLevel")]
    public string AccessLevel { get; set; } = "View";
}

/// <summary>
/// Response of the dashboard "GenerateToken" request: the embed token.
/// </summary>
public sealed class DashboardEmbedTokenResponseDto
{
    [JsonProperty("token")]
    public string Token { get; set; }

    [JsonProperty("tokenId")]
    public string TokenId { get; set; }

    [JsonProperty("expiration")]
    public System.DateTime Expiration { get; set; }
}
