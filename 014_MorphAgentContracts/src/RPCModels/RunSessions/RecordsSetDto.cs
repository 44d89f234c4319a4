/*
 * Protobuf shapes for a set of records. RecordsSetDto holds RecordItemDto entries, and each entry
 * is a key with an array of name/value pairs. ProjectReferenceDto is a two-way union that names a
 * project either by local path or by Guid. The argument-checking constructors serve code that
 * builds records, while the empty constructors let deserialization create the objects without
 * those checks.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions;

[ProtoContract]
public class RecordKeyValueItemDto
{
    [ProtoMember(1)]
    public string Name { get; set; }
    
    [ProtoMember(2)]
    public string Value { get; set; }
    
    public RecordKeyValueItemDto(string name, string value)
    {
        // Name must not be null, but Value may be null.
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Value = value;
    }
    
    public RecordKeyValueItemDto(){}
}

[ProtoContract]
[ProtoInclude(100, typeof(LocalFile))]
[ProtoInclude(101, typeof(VirtualProjectId))]
public abstract class ProjectReferenceDto { protected ProjectReferenceDto(){} }

[ProtoContract]
public sealed class LocalFile : ProjectReferenceDto
{
    [ProtoMember(1)]
    public string ProjectPath { get; set; }
}

[ProtoContract]
public sealed class VirtualProjectId : ProjectReferenceDto
{
    [ProtoMember(1)]
    public Guid Value { get; set; }
}

[ProtoContract]
public class RecordItemDto
{
    [ProtoMember(1)]
    public string Key { get; set; }
    
    /// <summary>
    /// The initializer keeps Items non-null when a message carries no items.
    /// </summary>
    [ProtoMember(2)]
    public RecordKeyValueItemDto[] Items { get; set; } = Array.Empty<RecordKeyValueItemDto>();
    
    public RecordItemDto(string key, RecordKeyValueItemDto[] items)
    {
        Key = key ?? throw new ArgumentNullException(nameof(key));
        Items = items ?? throw new ArgumentNullException(nameof(items));
    }
    
    public RecordItemDto(){}
}

[ProtoContract]
public class RecordsSetDto
{
    [ProtoMember(1)]
    public List<RecordItemDto> Records { get; set; } = new();
}
