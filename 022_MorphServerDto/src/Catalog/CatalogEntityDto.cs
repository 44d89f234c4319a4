using Morph.Server.Dto.V1.Projects;
using Newtonsoft.Json;
using CatalogDatabaseQueryDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogDatabaseQueryDto;
using CatalogMetricDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogMetricDto;
using CatalogRelatedEntityDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogRelatedEntityDto;
using PowerBiAssetDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.PowerBiAssetDto;
using TableauAssetDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.TableauAssetDto;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// A catalog item with its result, computed value, metadata, commands and related items.
    /// </summary>
    public sealed class CatalogEntityDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("parentId")]
        public Guid ParentId { get; set; }

        [JsonProperty("displayName")]
        public string? DisplayName { get; set; }

        [JsonProperty("result")]
        public CatalogResultDto? Result { get; set; }

        [JsonProperty("computedMetric", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogComputedMetricDto? ComputedMetric { get; set; }

        [JsonProperty("computedState", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogComputedStateDto? ComputedState { get; set; }

        [JsonProperty("configuration")]
        public string? Configuration { get; set; }

        [JsonProperty("fullPath")]
        public string? FullPath { get; set; }

        [JsonProperty("icon")]
        public string? Icon { get; set; }

        [JsonProperty("projectPath")]
        public string? ProjectPath { get; set; }

        [JsonProperty("previewData")]
        public string? PreviewData { get; set; }

        [JsonProperty("previewType")]
        public string? PreviewType { get; set; }

        [JsonProperty("analysisViewXML")]
        public string? AnalysisViewXML { get; set; }

        [JsonProperty("longDescription")]
        public string? LongDescription { get; set; }

        [JsonProperty("shortDescription")]
        public string? ShortDescription { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; } = Array.Empty<string>();

        [JsonProperty("parameterNames")]
        public string[] ParameterNames { get; set; } = Array.Empty<string>();

        [JsonProperty("createdUTC")]
        public DateTime? CreatedUTC { get; set; }

        [JsonProperty("updatedUTC")]
        public DateTime? UpdatedUTC { get; set; }

        [JsonProperty("lastEditedBy")]
        public string? LastEditedBy { get; set; }

        [JsonProperty("createdBy")]
        public string? CreatedBy { get; set; }

        [JsonProperty("certification")]
        public CatalogCertifificationRecordDto? Certification { get; set; }

        [JsonProperty("relatedEntities")]
        public Guid[] RelatedEntities { get; set; } = Array.Empty<Guid>();

        [JsonProperty("relatedItems", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogRelatedEntityDto[]? RelatedItems { get; set; }

        [JsonProperty("metadata")]
        public CatalogMetadataEntityDto[]? Metadata { get; set; }

        [JsonProperty("commands")]
        public CatalogItemCommandDto[]? Commands { get; set; }

        [JsonProperty("moduleInfo", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogModuleInfoDto[]? ModuleInfo { get; set; }
    }

    /// <summary>
    /// What a catalog item gives: TypeCode (a catalog entity type) and the members of that type; the
    /// others stay null and are left out of the JSON.
    /// </summary>
    public sealed class CatalogResultDto
    {
        [JsonProperty("typeCode")]
        public string? TypeCode { get; set; }

        [JsonProperty("staticDatasetFileName", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticDatasetFileName { get; set; }

        [JsonProperty("staticFileName", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFileName { get; set; }

        [JsonProperty("staticFileSource", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFileSource { get; set; }

        [JsonProperty("staticFileConnectorName", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFileConnectorName { get; set; }

        [JsonProperty("staticFilePartition", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFilePartition { get; set; }

        [JsonProperty("staticFolderName", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFolderName { get; set; }

        [JsonProperty("staticFolderSource", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFolderSource { get; set; }

        [JsonProperty("staticFolderConnectorName", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFolderConnectorName { get; set; }

        [JsonProperty("staticFolderPartition", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticFolderPartition { get; set; }

        [JsonProperty("staticUri", NullValueHandling = NullValueHandling.Ignore)]
        public string? StaticUri { get; set; }

        [JsonProperty("databaseQuery", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogDatabaseQueryDto? DatabaseQuery { get; set; }

        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogStateDto? State { get; set; }

        [JsonProperty("metric", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogMetricDto? Metric { get; set; }

        [JsonProperty("tableauAsset", NullValueHandling = NullValueHandling.Ignore)]
        public TableauAssetDto? TableauAsset { get; set; }

        [JsonProperty("powerBiAsset", NullValueHandling = NullValueHandling.Ignore)]
        public PowerBiAssetDto? PowerBiAsset { get; set; }
    }

    /// <summary>
    /// Who certified a catalog item, with the signature and when the certification expires.
    /// </summary>
    public sealed class CatalogCertifificationRecordDto
    {
        [JsonProperty("certifiedBy")]
        public string? CertifiedBy { get; set; }

        [JsonProperty("signature")]
        public string? Signature { get; set; }

        [JsonProperty("expiresUTC")]
        public DateTime? ExpiresUTC { get; set; }
    }

    /// <summary>
    /// A field of a catalog item's data.
    /// </summary>
    public sealed class CatalogMetadataEntityDto
    {
        [JsonProperty("name")]
        public string Name { get; set; } = null!;

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("dataType")]
        public string DataType { get; set; } = null!;

        [JsonProperty("dataRole")]
        public string? DataRole { get; set; }

        [JsonProperty("isOptional")]
        public bool IsOptional { get; set; }

        [JsonProperty("container")]
        public Guid Container { get; set; }

        [JsonProperty("createdUTC")]
        public DateTime? CreatedUTC { get; set; }
    }

    /// <summary>
    /// A module of the item's project, whether it is the default one, and its parameters.
    /// </summary>
    public sealed class CatalogModuleInfoDto
    {
        [JsonProperty("moduleName")]
        public string? ModuleName { get; set; }

        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }

        [JsonProperty("parameters")]
        public DataCatalogItemParametersInfoDto? Parameters { get; set; }
    }

    /// <summary>
    /// One page of catalog items, with the total count and whether more follow.
    /// </summary>
    public sealed class CatalogEntityListDto
    {
        [JsonProperty("items")]
        public List<CatalogEntityDto> Items { get; set; } = new();

        [JsonProperty("totalItemsCount")]
        public int TotalItemsCount { get; set; }

        [JsonProperty("hasMore")]
        public bool HasMore { get; set; }
    }
}
