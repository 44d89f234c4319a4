/*
 * Holds one catalog entity as a data contract. Each DataMember name fixes the camelCase key the
 * property is read from and written to, so renaming a C# property leaves the wire format alone,
 * but editing a Name string changes it. Nested parts such as the result, computed metric, computed
 * state, certification, commands and module info live in their own DTO types. Codes travel as
 * plain strings, and the nested static classes collect the known code values as constants so
 * callers compare against one spelling instead of repeating literals.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// Under DataContract only members marked with DataMember take part in serialization, so a new
/// property without the attribute stays local to the object.
/// </summary>
[DataContract]
public sealed class CatalogEntityDto
{
    [DataMember(Name = "id")]
    public Guid Id { get; set; }

    [DataMember(Name = "parentId")]
    public Guid ParentId { get; set; }

    [DataMember(Name = "displayName")]
    public string? DisplayName { get; set; }

    [DataMember(Name = "result")]
    public CatalogResultDto? Result { get; set; }

    [DataMember(Name = "computedMetric")]
    public CatalogComputedMetricDto? ComputedMetric { get; set; }

    [DataMember(Name = "computedState")]
    public CatalogComputedStateDto? ComputedState { get; set; }

    [DataMember(Name = "configuration")]
    public string? Configuration { get; set; }

    [DataMember(Name = "fullPath")]
    public string? FullPath { get; set; }
    
    [DataMember(Name = "icon")]
    public string? Icon { get; set; }

    [DataMember(Name = "projectPath")]
    public string? ProjectPath { get; set; }

    [DataMember(Name = "previewData")]
    public string? PreviewData { get; set; }

    [DataMember(Name = "previewType")]
    public string? PreviewType { get; set; }

    [DataMember(Name = "analysisViewXML")]
    public string? AnalysisViewXML { get; set; }

    [DataMember(Name = "longDescription")]
    public string? LongDescription { get; set; }

    [DataMember(Name = "shortDescription")]
    public string? ShortDescription { get; set; }

    /// <summary>
    /// A newly constructed instance starts with empty arrays here and in the other collection
    /// properties, so code that builds the object in memory can iterate them without a null check.
    /// </summary>
    [DataMember(Name = "tags")]
    public string[] Tags { get; set; } = Array.Empty<string>();

    [DataMember(Name = "parameterNames")]
    public string[] ParameterNames { get; set; } = Array.Empty<string>();
    
    /// <summary>
    /// Timestamps stay as the raw strings from the payload; this type does no parsing or time-zone
    /// handling, so callers convert them where needed.
    /// </summary>
    [DataMember(Name = "createdUTC")]
    public string CreatedUTC { get; set; }

    [DataMember(Name = "updatedUTC")]
    public string UpdatedUTC { get; set; }

    [DataMember(Name = "lastEditedBy")]
    public string LastEditedBy { get; set; }

    [DataMember(Name = "createdBy")]
    public string? CreatedBy { get; set; }

    [DataMember(Name = "certification")]
    public CatlogCertifificationRecord? Certification { get; set; }

    /// <summary>
    /// RelatedEntities holds bare ids and RelatedItems holds full related-entity objects; they are
    /// separate members and nothing here keeps them in step.
    /// </summary>
    [DataMember(Name = "relatedEntities")]
    public Guid[] RelatedEntities { get; set; } = Array.Empty<Guid>();

    [DataMember(Name = "relatedItems")]
    public CatalogRelatedEntityDto[] RelatedItems { get; set; } = Array.Empty<CatalogRelatedEntityDto>();

    [DataMember(Name = "metadata")]
    public CatalogMetadataEntityDto[] Metadata { get; set; } = Array.Empty<CatalogMetadataEntityDto>();

    [DataMember(Name = "commands")]
    public CatalogItemCommandDto[] Commands { get; set; } = Array.Empty<CatalogItemCommandDto>();

    [DataMember(Name = "moduleInfo")]
    public CatalogModuleInfoDto[] ModuleInfo { get; set; } = Array.Empty<CatalogModuleInfoDto>();

    /// <summary>
    /// Each constant below is built with nameof, so its value equals its identifier; for example,
    /// RetrieveDataset is the string "RetrieveDataset". Renaming an identifier therefore changes
    /// the value that gets compared.
    /// </summary>
    public static class CommandActionCodes
    {
        public const string RetrieveDataset = nameof(RetrieveDataset);

        public const string RetrieveFile = nameof(RetrieveFile);

        public const string OpenWebLink = nameof(OpenWebLink);

        public const string RunWorkflow = nameof(RunWorkflow);

        public const string Unknown = nameof(Unknown);

        public const string OpenTableauView = nameof(OpenTableauView);
        public const string OpenPowerBiView = nameof(OpenPowerBiView);

        public const string TransformDataset = nameof(TransformDataset);

        public const string ExportDataset = nameof(ExportDataset);
    }

    public static class CommandParameterSourceCodes
    {
        public const string Column = nameof(Column);

        public const string SourceParameter = nameof(SourceParameter);

        /// <summary>
        /// Text breaks the nameof pattern: its value is "Constant", not "Text", so comparisons must
        /// go through this constant rather than the identifier's spelling.
        /// </summary>
        public const string Text = "Constant";
    }

    public static class CommandTypeCodes
    {
        public const string Row = nameof(Row);

        public const string Column = nameof(Column);

        public const string Dataset = nameof(Dataset);

        public const string General = nameof(General);
    }

    /// <summary>
    /// Most of these values match property names of this class, but CertifiedBy, MetadataFieldName,
    /// MetadataFieldDescription and CommandName have no property of that name here.
    /// </summary>
    public static class MatchedInNames
    {
        public const string FullPath = nameof(FullPath);

        public const string Icon = nameof(Icon);

        public const string ProjectPath = nameof(ProjectPath);

        public const string CertifiedBy = nameof(CertifiedBy);

        public const string DisplayName = nameof(DisplayName);

        public const string LongDescription = nameof(LongDescription);

        public const string ShortDescription = nameof(ShortDescription);

        public const string CreatedBy = nameof(CreatedBy);

        public const string LastEditedBy = nameof(LastEditedBy);

        public const string MetadataFieldName = nameof(MetadataFieldName);

        public const string MetadataFieldDescription = nameof(MetadataFieldDescription);

        public const string CommandName = nameof(CommandName);
    }

    /// <summary>
    /// Zone names, each equal to its own identifier.
    /// </summary>
    public static class MetricZones
    {
        public const string Good = nameof(Good);

        public const string Bad = nameof(Bad);

        public const string Neutral = nameof(Neutral);
    }

    /// <summary>
    /// The set of type codes is fixed here at compile time, so a payload code outside it has no
    /// matching constant.
    /// </summary>
    public static class TypeCodes
    {
        public const string ComputedDataset = nameof(ComputedDataset);

        public const string Transformer = nameof(Transformer);

        public const string ComputedFile = nameof(ComputedFile);

        public const string ComputedLink = nameof(ComputedLink);

        public const string Workflow = nameof(Workflow);

        public const string Exporter = nameof(Exporter);

        public const string StaticDataset = nameof(StaticDataset);

        public const string StaticFile = nameof(StaticFile);

        public const string RemoteFolder = nameof(RemoteFolder);

        public const string StaticLink = nameof(StaticLink);

        public const string DatabaseQuery = nameof(DatabaseQuery);

        public const string Metric = nameof(Metric);

        public const string State = nameof(State);

        public const string TableauAsset = nameof(TableauAsset);
        public const string PowerBiAsset = nameof(PowerBiAsset);


        public const string Directory = nameof(Directory);
    }
}
