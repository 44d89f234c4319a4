/*
 * Wraps a state payload so its JSON carries a "type" discriminator, read live from Data, next to
 * the "data" object.
 */
using Newtonsoft.Json;
using System;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public sealed class ApiEnvironmentStateDto
{
    [JsonProperty("type")]
    public string Type => Data.Type;

    [JsonProperty("data")]
    public ApiEnvironmentStateDataDto Data { get; set; }

    public ApiEnvironmentStateDto(ApiEnvironmentStateDataDto stateDataDto)
    {
        Data = stateDataDto ?? throw new ArgumentNullException(nameof(stateDataDto));
    }
}
