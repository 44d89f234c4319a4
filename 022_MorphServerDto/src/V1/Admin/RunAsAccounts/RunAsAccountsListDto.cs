using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// The run-as accounts (workers) of the server, each by its name and the token that names it in requests.
/// </summary>
public sealed class RunAsAccountsListDto
{
    [JsonProperty("values")]
    public List<RunAsAccountListItemDto> Values { get; set; } = new List<RunAsAccountListItemDto>();
}

public sealed class RunAsAccountListItemDto
{
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("runAsAccountStringToken")]
    public string RunAsAccountStringToken { get; set; }

    /// <summary>
    /// Why the account cannot be used (a space's account the server no longer has); null for a usable one.
    /// </summary>
    [JsonProperty("error")]
    public string Error { get; set; }
}
