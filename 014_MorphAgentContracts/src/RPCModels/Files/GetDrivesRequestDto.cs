/*
 * Request to list drives; it is an empty message with no fields.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

[ProtoContract]
public sealed class GetDrivesRequestDto
{
}
