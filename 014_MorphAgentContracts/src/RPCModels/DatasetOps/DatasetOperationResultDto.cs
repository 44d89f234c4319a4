/*
 * Result of a dataset operation: its warning messages, an empty array by default.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.DatasetOps;

[ProtoContract]
public class DatasetOperationResultDto
{
    [ProtoMember(1)]
    public string[] Warnings { get; set; } = [];
}
