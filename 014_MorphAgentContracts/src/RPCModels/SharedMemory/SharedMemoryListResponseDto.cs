/*
 * Protobuf reply listing shared memory entries, each with a key, a cell value, an author and a
 * modified stamp sent as a string.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.SharedMemory;

[ProtoContract]
public class SharedMemoryListItemDto
{
    [ProtoMember(1)]
    public string Key { get; set; }
    
    [ProtoMember(2)]
    public SharedMemoryCellDto Value { get; set; }

    [ProtoMember(3)]
    public string Author { get; set;  }

    [ProtoMember(4)]
    public string Modified { get; set;  }
}

[ProtoContract]
public class SharedMemoryListResponseDto
{
    /// <summary>
    /// Starts empty, so a reply with no items reads as an empty list rather than null.
    /// </summary>
    [ProtoMember(1)]
    public List<SharedMemoryListItemDto> Items { get; set; } = new();
}
