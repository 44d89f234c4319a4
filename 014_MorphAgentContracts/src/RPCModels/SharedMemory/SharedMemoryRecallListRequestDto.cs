/*
 * Protobuf request for several keys at once, with a string option for keys that are not found.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public class SharedMemoryRecallListRequestDto
{
    [ProtoMember(1)]
    public string[] Keys { get; set; } = Array.Empty<string>();
    
    [ProtoMember(2)]
    public string KeyNotFoundOption { get;set; }
}
