/*
 * Returns a repository's shared connectors, a repository token, and a runtime credential status
 * per connector. Each status pairs a connector's id and name with an availability value. Both
 * lists start empty rather than null.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Morph.AgentContracts.RPCModels.Repository;

[ProtoContract]
public sealed class GetRepositoryConnectorsListResponseDto
{
    [ProtoMember(1)] public List<SharedConnectorDto> Connectors { get; set; } = new();
    [ProtoMember(2)]
    public RepositoryTokenDto RepositoryToken { get; set; } = null!;

    [ProtoMember(3)]
    public List<RuntimeConnectorCredentialStatusDto> RuntimeCredentialStatuses { get; set; } = new();
}

[ProtoContract]
public sealed class RuntimeConnectorCredentialStatusDto
{
    [ProtoMember(1)]
    public Guid ConnectorId { get; set; }

    [ProtoMember(2)]
    public string ConnectorName { get; set; } = "";

    /// <summary>
    /// An enum, so it reads as its zero member when the field is absent.
    /// </summary>
    [ProtoMember(3)]
    public RuntimeConnectorCredentialAvailabilityDto Availability { get; set; }
}
