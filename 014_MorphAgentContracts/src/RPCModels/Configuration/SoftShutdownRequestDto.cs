/*
 * Empty protobuf message: the request type alone signals a soft shutdown, no data.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration;

[ProtoContract]
public sealed class SoftShutdownRequestDto { }
