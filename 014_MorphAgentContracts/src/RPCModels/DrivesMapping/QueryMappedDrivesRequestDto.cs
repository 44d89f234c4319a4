/*
 * Request to list mapped drives; it is an empty message with no fields.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DrivesMapping;

[ProtoContract]
public sealed class QueryMappedDrivesRequestDto
{
}
