/*
 * Describes a catalog command and its settings as data contracts: the command entry itself, its
 * options, and the mapping from each parameter name to a value plus the source of that value. An
 * entry is either a command or a directory, distinguished by the EntityType string. Its target is
 * either an item or a module, chosen by the TargetType string, with the nested constant classes
 * giving the accepted spellings.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogItemCommandDto
{
    [DataMember(Name = "id")]
    public Guid Id { get; set; }

    /// <summary>
    /// ParentDirId is nullable while ParentId is not, so an entry can exist without a parent
    /// directory but always carries a ParentId value.
    /// </summary>
    [DataMember(Name = "parentDirId")]
    public Guid? ParentDirId { get; set; }

    [DataMember(Name = "entityType")]
    public string EntityType { get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "parentId")]
    public Guid ParentId { get; set; }

    [DataMember(Name = "target")]
    public string Target { get; set; }

    [DataMember(Name = "targetType")]
    public string TargetType { get; set; }

    [DataMember(Name = "action")]
    public string Action { get; set; }

    [DataMember(Name = "commandType")]
    public string CommandType { get; set; }

    [DataMember(Name = "label")]
    public string Label { get; set; }

    /// <summary>
    /// ParameterMapping and Options have no default, so they are null on a new instance until set.
    /// </summary>
    [DataMember(Name = "parameterMapping")]
    public CatalogItemCommandParameterMappingDto[] ParameterMapping { get; set; }

    [DataMember(Name = "options")]
    public CatalogItemCommandOptionsDto Options { get; set; }

    [DataMember(Name = "createdUTC")]
    public string CreatedUTC { get; set; }

    [DataMember(Name = "updatedUTC")]
    public string UpdatedUTC { get; set; }

    public static class EntityTypes
    {
        public const string Command = nameof(Command);

        public const string Directory = nameof(Directory);
    }

    public static class TargetTypes
    {
        public const string Item = nameof(Item);

        public const string Module = nameof(Module);
    }
}

[DataContract]
public sealed class CatalogItemCommandOptionsDto
{
    [DataMember(Name = "alwaysPromptForParameters")]
    public bool AlwaysPromptForParameters { get; set; }

    [DataMember(Name = "columnValueSeparator")]
    public string ColumnValueSeparator { get; set; }

    /// <summary>
    /// This flag is nullable, unlike AlwaysPromptForParameters, so an unset value can be told apart
    /// from false.
    /// </summary>
    [DataMember(Name = "reloadOnCompletion")]
    public bool? ReloadOnCompletion { get; set; }
}

[DataContract]
public sealed class CatalogItemCommandParameterMappingDto
{
    [DataMember(Name = "parameterName")]
    public string ParameterName { get; set; }

    [DataMember(Name = "value")]
    public CatalogItemCommandValueMappingDto Value { get; set; }
}

[DataContract]
public sealed class CatalogItemCommandValueMappingDto
{
    [DataMember(Name = "contents")]
    public string Contents { get; set; }

    [DataMember(Name = "source")]
    public string Source { get; set; }
}
