/*
 * Empty protobuf message: the request type alone signals a run and carries no data.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration;

[ProtoContract]
public sealed class RunRequestDto { }
