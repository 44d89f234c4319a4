using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

/// <summary>
/// A new run-as account: the Windows account its worker runs as, that account's password and an optional label.
/// </summary>
public sealed class RunAsAccountCreateRequestDto
{
    [JsonProperty("windowsAccount")]
    public string WindowsAccount { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    [JsonProperty("label")]
    public string Label { get; set; }
}

/// <summary>
/// The run-as account made: its id and full name.
/// </summary>
public sealed class RunAsAccountCreateResponseDto
{
    [JsonProperty("runAsAccountId")]
    public Guid RunAsAccountId { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public sealed class RunAsAccountChangePasswordRequestDto
{
    [JsonProperty("password")]
    public string Password { get; set; }
}

/// <summary>
/// A blank label clears the label.
/// </summary>
public sealed class RunAsAccountChangeLabelRequestDto
{
    [JsonProperty("label")]
    public string Label { get; set; }
}
