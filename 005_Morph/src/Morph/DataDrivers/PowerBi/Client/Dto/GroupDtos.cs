using System;
using Newtonsoft.Json;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// Response of the Power BI "Groups - Get Groups" request: one page of workspaces.
/// </summary>
public sealed class GroupsListResponseDto
{
    [JsonProperty("value")]
    public GroupListItemDto[] Value { get; set; }
}

/// <summary>
/// A Power BI workspace (group) as the groups list returns it.
/// </summary>
public sealed class GroupListItemDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}
