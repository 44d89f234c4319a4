/*
 * One entry of a folder comparison: a relative path in field 1 and the kind of difference in field
 * 2.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files;
[ProtoContract]
public sealed class FolderCompareItemDto
{
    [ProtoMember(1)]
    public string RelativePath
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public DifferenceTypeDto DifferenceType
    {
        get;
        set;
    }

    public FolderCompareItemDto(
        string relativePath,
        DifferenceTypeDto differenceType)
    {
        // Rejects a null path at construction. The parameterless constructor below skips this
        // check, so deserialized items can still hold null.
        this.RelativePath = relativePath ?? throw new ArgumentNullException(nameof(relativePath));
        this.DifferenceType = differenceType;
    }

    public FolderCompareItemDto()
    {
    }
}
