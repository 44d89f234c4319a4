/*
 * Folder comparison result holding FolderCompareItemDto entries; the array starts empty, so a
 * result with no differences arrives as an empty array.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;

using System;

[ProtoContract]
public class FolderCompareResultDto
{
    [ProtoMember(1)]
    public FolderCompareItemDto[] Values
    {
        get;
        set;
    } = Array.Empty<FolderCompareItemDto>();
}
