/*
 * Describes a project parameter as a protobuf-net polymorphic contract. The abstract base holds
 * the name, note, display name and string value that all kinds share. Each nested sealed class
 * adds the fields for one kind of input. The ProtoInclude tags on the base choose the concrete
 * class on the wire, so a receiver gets back the same subtype the sender built. The base's
 * deserialization hook forwards to a virtual method, which a subtype overrides to reset its state
 * before fields are read.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

/// <summary>
/// Subtype tags 100 to 109 belong to the wire format. Changing or reusing one makes existing
/// payloads decode as a different kind of parameter.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(FilePath))]
[ProtoInclude(101, typeof(Text))]
[ProtoInclude(102, typeof(Checkbox))]
[ProtoInclude(103, typeof(FolderPath))]
[ProtoInclude(104, typeof(Date))]
[ProtoInclude(105, typeof(Calculated))]
[ProtoInclude(106, typeof(FixedList))]
[ProtoInclude(107, typeof(MultipleChoice))]
[ProtoInclude(108, typeof(UploadsParameter))]
[ProtoInclude(109, typeof(ColumnSelector))]
public abstract class MorphParameterDto
{
    [ProtoMember(1)] public string Name { get; set; } = string.Empty;
    [ProtoMember(2)] public string Note { get; set; } = string.Empty;
    [ProtoMember(3)] public string DisplayName { get; set; } = string.Empty;
    [ProtoMember(4)] public string StringValue { get; set; } = string.Empty;

    /// <summary>
    /// protobuf-net runs the deserialization callbacks of the root type only, so a subtype resets
    /// its values through this hook.
    /// </summary>
    [ProtoBeforeDeserialization]
    private void BeforeDeserialization() => OnBeforeDeserialization();

    /// <summary>
    /// Does nothing by default. A subtype overrides it when an initializer's value must not survive
    /// into a received message.
    /// </summary>
    protected virtual void OnBeforeDeserialization()
    {
    }

    [ProtoContract]
    public sealed class FilePath : MorphParameterDto
    {
        [ProtoMember(5)] public string Value { get; set; } = string.Empty;
    }

    [ProtoContract]
    public sealed class Text : MorphParameterDto
    {
        [ProtoMember(5)] public string Value { get; set; } = string.Empty;
        [ProtoMember(6)] public bool MultiLine { get; set; }
    }

    [ProtoContract]
    public sealed class Checkbox : MorphParameterDto
    {
        /// <summary>
        /// Nullable, so a receiver can tell a value that was never sent (null, because of the reset
        /// below) from an explicit false. An instance built locally still starts at false.
        /// </summary>
        [ProtoMember(5)] public bool? Value { get; set; } = false;

        /// <summary>
        /// An absent value stays null on receipt rather than taking the initializer's false.
        /// </summary>
        protected override void OnBeforeDeserialization()
        {
            Value = null;
        }
    }

    [ProtoContract]
    public sealed class FolderPath : MorphParameterDto
    {
        [ProtoMember(5)] public string Value { get; set; } = string.Empty;
    }
        
    /// <summary>
    /// Date and Calculated add no fields of their own, so only the base's four strings travel for
    /// them.
    /// </summary>
    [ProtoContract]
    public sealed class Date : MorphParameterDto
    {
    }

    [ProtoContract]
    public sealed class Calculated : MorphParameterDto
    {
    }
        
    [ProtoContract]
    public sealed class FixedList : MorphParameterDto
    {
        /// <summary>
        /// Value starts null here, while the other string values in this file start empty.
        /// </summary>
        [ProtoMember(5)] public string Value { get; set; } = null!;
        [ProtoMember(6)] public ParameterValueListItemDto[] Values { get; set; } = Array.Empty<ParameterValueListItemDto>();
    }
        
    [ProtoContract]
    public sealed class MultipleChoice : MorphParameterDto
    {
        /// <summary>
        /// Value is an array, so several entries travel together, unlike the single string Value of
        /// the other kinds.
        /// </summary>
        [ProtoMember(5)] public string[] Value { get; set; } = Array.Empty<string>();
        [ProtoMember(6)] public ParameterValueListItemDto[] Values { get; set; } = Array.Empty<ParameterValueListItemDto>();
        [ProtoMember(7)] public string SeparatorString { get; set; } = "";
    }
    
    [ProtoContract]
    public sealed class UploadsParameter : MorphParameterDto
    {
        /// <summary>
        /// Limits on uploads are plain integers. MaxFileSizeKb is measured in kilobytes, so 2048
        /// means 2048 KB.
        /// </summary>
        [ProtoMember(5)] public int MinFileCount { get; set; }

        [ProtoMember(6)] public int MaxFileCount { get; set; }

        [ProtoMember(7)] public int MaxFileSizeKb { get; set; }

        [ProtoMember(8)] public string[] AllowedExtensions { get; set; } = Array.Empty<string>();

        [ProtoMember(9)] public bool RestrictFileTypes { get; set; }
    }

    [ProtoContract]
    public sealed class ColumnSelector : MorphParameterDto
    {
        [ProtoMember(5)] public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Mode is an enum, so it reads as its zero member when the field is absent.
        /// </summary>
        [ProtoMember(6)] public ColumnSelectorModeDto Mode { get; set; }

        [ProtoMember(7)] public string SeparatorString { get; set; } = "";
    }

}
