/*
 * Defines data-transfer shapes for a catalog and computation service: catalog results (metric,
 * state, static files and folders, Tableau and Power BI assets), search results with hits and
 * paging data, state meanings, certification records, certificate allowlist entries and
 * computation notifications. Each class keeps private fields behind plain get/set properties, with
 * no validation or logic. On most classes, each property's DataMember Name fixes the camelCase key
 * used when serialized. The types nest: a CatalogResultDto can hold a CatalogMetricDto, which in
 * turn holds zone, threshold and format DTOs. Instances share no state, and no call order is
 * required beyond constructing an object and then setting its properties.
 */
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{

    
    /// <summary>
    /// Describes a metric on a catalog result as a ValuePath string plus optional zones, thresholds
    /// and number format. Every member is a reference type that the parameterless constructor
    /// leaves null, so readers must null-check each one, including both arrays, before use.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogMetricDto
    {
        /// <summary>
        /// Kept as a plain string; nothing in this class parses it or checks its syntax.
        /// </summary>
        private string valuePath;
        
        /// <summary>
        /// The getter returns the same array instance that was set, so writing into the returned
        /// array changes this DTO's contents as well.
        /// </summary>
        private CatalogMetricZoneDto[] zones;
        
        /// <summary>
        /// Elements keep the order they were supplied in; this class neither sorts thresholds nor
        /// removes duplicates.
        /// </summary>
        private CatalogMetricThresholdDto[] thresholds;
        
        /// <summary>
        /// Null until set, so code reading format options must check this reference first.
        /// </summary>
        private CatalogMetricFormatDto format;
        
        public CatalogMetricDto() {
        }
        
        /// <summary>
        /// The Name argument fixes the serialized key. Renaming the C# property leaves the wire
        /// contract unchanged, but editing the Name string changes the key that both sides must
        /// agree on.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name="valuePath")]
        public string ValuePath {
            get {
                return this.valuePath;
            }
            set {
                this.valuePath = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="zones")]
        public CatalogMetricZoneDto[] Zones {
            get {
                return this.zones;
            }
            set {
                this.zones = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="thresholds")]
        public CatalogMetricThresholdDto[] Thresholds {
            get {
                return this.thresholds;
            }
            set {
                this.thresholds = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="format")]
        public CatalogMetricFormatDto Format {
            get {
                return this.format;
            }
            set {
                this.format = value;
            }
        }
    }
    
    /// <summary>
    /// Holds number-formatting options for a metric. The two bool flags and DecimalPlaces are value
    /// types, so a payload that omits them yields false and 0, which cannot be told apart from an
    /// explicit false or zero. The string options stay null when omitted.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogMetricFormatDto
    {
        private bool noFormatting;
        
        private string decimalSeparator;
        
        /// <summary>
        /// Not range-checked here; a negative or very large count is stored exactly as given.
        /// </summary>
        private int decimalPlaces;
        
        private string thousandSeparator;
        
        /// <summary>
        /// Free text: this class defines and enforces no set of allowed negative-number formats.
        /// </summary>
        private string negativeNumberFormat;
        
        /// <summary>
        /// Independent of NoFormatting at this level: the two flags can be set in any combination,
        /// and nothing here decides which one takes precedence.
        /// </summary>
        private bool noScaling;
        
        /// <summary>
        /// The thousands, millions and billions prefixes are three separate nullable strings, one
        /// per magnitude, and none of them is tied to NoScaling by this class.
        /// </summary>
        private string thousandsScalingPrefix;
        
        private string millionsScalingPrefix;
        
        private string billionsScalingPrefix;
        
        /// <summary>
        /// Custom prefix and postfix are stored verbatim, including any whitespace they contain.
        /// </summary>
        private string numberCustomPrefix;
        
        private string numberCustomPostfix;
        
        public CatalogMetricFormatDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="noFormatting")]
        public bool NoFormatting {
            get {
                return this.noFormatting;
            }
            set {
                this.noFormatting = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="decimalSeparator")]
        public string DecimalSeparator {
            get {
                return this.decimalSeparator;
            }
            set {
                this.decimalSeparator = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="decimalPlaces")]
        public int DecimalPlaces {
            get {
                return this.decimalPlaces;
            }
            set {
                this.decimalPlaces = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="thousandSeparator")]
        public string ThousandSeparator {
            get {
                return this.thousandSeparator;
            }
            set {
                this.thousandSeparator = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="negativeNumberFormat")]
        public string NegativeNumberFormat {
            get {
                return this.negativeNumberFormat;
            }
            set {
                this.negativeNumberFormat = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="noScaling")]
        public bool NoScaling {
            get {
                return this.noScaling;
            }
            set {
                this.noScaling = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="thousandsScalingPrefix")]
        public string ThousandsScalingPrefix {
            get {
                return this.thousandsScalingPrefix;
            }
            set {
                this.thousandsScalingPrefix = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="millionsScalingPrefix")]
        public string MillionsScalingPrefix {
            get {
                return this.millionsScalingPrefix;
            }
            set {
                this.millionsScalingPrefix = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="billionsScalingPrefix")]
        public string BillionsScalingPrefix {
            get {
                return this.billionsScalingPrefix;
            }
            set {
                this.billionsScalingPrefix = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="numberCustomPrefix")]
        public string NumberCustomPrefix {
            get {
                return this.numberCustomPrefix;
            }
            set {
                this.numberCustomPrefix = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="numberCustomPostfix")]
        public string NumberCustomPostfix {
            get {
                return this.numberCustomPostfix;
            }
            set {
                this.numberCustomPostfix = value;
            }
        }
    }
    
    /// <summary>
    /// Pairs a ValuePath string with an optional decimal Value. Either, both or neither may be set,
    /// because the class checks neither for presence.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogMetricThresholdDto
    {
        private string valuePath;
        
        /// <summary>
        /// A nullable decimal, so a threshold without a fixed number stays null instead of becoming
        /// 0. Using decimal keeps base-10 values such as 0.1 exact.
        /// </summary>
        private System.Nullable<decimal> thresholdValue;
        
        public CatalogMetricThresholdDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="valuePath")]
        public string ValuePath {
            get {
                return this.valuePath;
            }
            set {
                this.valuePath = value;
            }
        }
        
        /// <summary>
        /// Payloads carry this member under the short key "value", even though the backing field is
        /// named thresholdValue.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name="value")]
        public System.Nullable<decimal> Value {
            get {
                return this.thresholdValue;
            }
            set {
                this.thresholdValue = value;
            }
        }
    }
    
    /// <summary>
    /// Holds only a free-text zone type, serialized under the key "type"; no allowed values are
    /// listed or checked here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogMetricZoneDto
    {
        private string zoneType;
        
        public CatalogMetricZoneDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="type")]
        public string Type {
            get {
                return this.zoneType;
            }
            set {
                this.zoneType = value;
            }
        }
    }
    
    /// <summary>
    /// Names a module, flags whether it is the default, and carries its parameter info. IsDefault
    /// is a bool, so a missing value reads as false. When several modules appear in a list, nothing
    /// here ensures that at most one is marked default.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogModuleInfoDto
    {
        private string moduleName;
        
        private bool isDefault;
        
        private CatalogItemParametersInfoDto parameters;
        
        public CatalogModuleInfoDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="moduleName")]
        public string ModuleName {
            get {
                return this.moduleName;
            }
            set {
                this.moduleName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="isDefault")]
        public bool IsDefault {
            get {
                return this.isDefault;
            }
            set {
                this.isDefault = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="parameters")]
        public CatalogItemParametersInfoDto Parameters {
            get {
                return this.parameters;
            }
            set {
                this.parameters = value;
            }
        }
    }
    
    /// <summary>
    /// A short descriptor of another catalog entity, identified by a Guid. Id is a non-nullable
    /// value type, so it always holds some value, while each string member may be null.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogRelatedEntityDto
    {
        private System.Guid id;
        
        private string name;
        
        private string icon;
        
        private string shortDescription;
        
        /// <summary>
        /// A plain string; nothing here checks it against CatalogResultDto.TypeCode or against any
        /// list of codes.
        /// </summary>
        private string resultTypeCode;
        
        public CatalogRelatedEntityDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="id")]
        public System.Guid Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="icon")]
        public string Icon {
            get {
                return this.icon;
            }
            set {
                this.icon = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="shortDescription")]
        public string ShortDescription {
            get {
                return this.shortDescription;
            }
            set {
                this.shortDescription = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="resultTypeCode")]
        public string ResultTypeCode {
            get {
                return this.resultTypeCode;
            }
            set {
                this.resultTypeCode = value;
            }
        }
    }
    
    /// <summary>
    /// Describes what a catalog item produces: a TypeCode string alongside many optional parts
    /// (computed dataset, file or URI, database query, metric, state, Tableau or Power BI asset,
    /// and static folder, file, dataset file or URI). The class enforces no link between TypeCode
    /// and which parts are filled, so a reader picks a part based on the code and still gets null
    /// if that part was never set.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogResultDto
    {
        private string typeCode;
        
        /// <summary>
        /// The wire key is "computedDataset", while the C# property is ComputedDatasetTableName, so
        /// a text search for the wire key will not find this property by its name.
        /// </summary>
        private string computedDatasetTableName;
        
        /// <summary>
        /// ComputedFile and ComputedUri share the CatalogComputedResultDto type but are separate
        /// references. Each may be set or left null independently of the other.
        /// </summary>
        private CatalogComputedResultDto computedFile;
        
        private CatalogComputedResultDto computedUri;
        
        private CatalogDatabaseQueryDto databaseQuery;
        
        private CatalogMetricDto metric;
        
        private CatalogStateDto state;
        
        /// <summary>
        /// The Tableau and Power BI assets are two independent optional references, and nothing
        /// here prevents both from being set at once.
        /// </summary>
        private TableauAssetDto tableauAsset;
        
        private PowerBiAssetDto powerBiAsset;
        
        /// <summary>
        /// The static folder and static file are each described by a triple of name, source and
        /// connector name. StaticSourceCodes below lists two source strings, but these fields
        /// accept any string.
        /// </summary>
        private string staticFolderName;
        
        private string staticFolderSource;
        
        private string staticFolderConnectorName;
        
        private string staticFileName;
        
        private string staticFileSource;
        
        private string staticFileConnectorName;
        
        private string staticDatasetFileName;
        
        /// <summary>
        /// Stored as a plain string rather than System.Uri, so the value is not parsed or validated
        /// when it is set.
        /// </summary>
        private string staticUri;
        
        public CatalogResultDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="typeCode")]
        public string TypeCode {
            get {
                return this.typeCode;
            }
            set {
                this.typeCode = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="computedDataset")]
        public string ComputedDatasetTableName {
            get {
                return this.computedDatasetTableName;
            }
            set {
                this.computedDatasetTableName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="computedFile")]
        public CatalogComputedResultDto ComputedFile {
            get {
                return this.computedFile;
            }
            set {
                this.computedFile = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="computedUri")]
        public CatalogComputedResultDto ComputedUri {
            get {
                return this.computedUri;
            }
            set {
                this.computedUri = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="databaseQuery")]
        public CatalogDatabaseQueryDto DatabaseQuery {
            get {
                return this.databaseQuery;
            }
            set {
                this.databaseQuery = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="metric")]
        public CatalogMetricDto Metric {
            get {
                return this.metric;
            }
            set {
                this.metric = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="state")]
        public CatalogStateDto State {
            get {
                return this.state;
            }
            set {
                this.state = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="tableauAsset")]
        public TableauAssetDto TableauAsset {
            get {
                return this.tableauAsset;
            }
            set {
                this.tableauAsset = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="powerBiAsset")]
        public PowerBiAssetDto PowerBiAsset {
            get {
                return this.powerBiAsset;
            }
            set {
                this.powerBiAsset = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticFolderName")]
        public string StaticFolderName {
            get {
                return this.staticFolderName;
            }
            set {
                this.staticFolderName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticFolderSource")]
        public string StaticFolderSource {
            get {
                return this.staticFolderSource;
            }
            set {
                this.staticFolderSource = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticFolderConnectorName")]
        public string StaticFolderConnectorName {
            get {
                return this.staticFolderConnectorName;
            }
            set {
                this.staticFolderConnectorName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticFileName")]
        public string StaticFileName {
            get {
                return this.staticFileName;
            }
            set {
                this.staticFileName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticFileSource")]
        public string StaticFileSource {
            get {
                return this.staticFileSource;
            }
            set {
                this.staticFileSource = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticFileConnectorName")]
        public string StaticFileConnectorName {
            get {
                return this.staticFileConnectorName;
            }
            set {
                this.staticFileConnectorName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticDatasetFileName")]
        public string StaticDatasetFileName {
            get {
                return this.staticDatasetFileName;
            }
            set {
                this.staticDatasetFileName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="staticUri")]
        public string StaticUri {
            get {
                return this.staticUri;
            }
            set {
                this.staticUri = value;
            }
        }
        
        /// <summary>
        /// Holds the source strings for the static folder and file members. Because these are
        /// const, their values are compiled into every caller, so changing one requires rebuilding
        /// each assembly that uses it.
        /// </summary>
        public static class StaticSourceCodes {
            
            public const string Server = "Server";
            
            public const string Connector = "Connector";
        }
    }
    
    /// <summary>
    /// One match inside a search result: the matched text, where it matched, an optional metadata
    /// field name, and optional start and end indexes. The indexes are nullable ints, so a hit
    /// without positions keeps null rather than 0. Nothing checks that StartIndex is at most
    /// EndIndex or that either falls inside Contents.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogSearchHitDto
    {
        private string contents;
        
        private string matchedIn;
        
        private string metadataFieldName;
        
        private System.Nullable<int> startIndex;
        
        private System.Nullable<int> endIndex;
        
        public CatalogSearchHitDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="contents")]
        public string Contents {
            get {
                return this.contents;
            }
            set {
                this.contents = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="matchedIn")]
        public string MatchedIn {
            get {
                return this.matchedIn;
            }
            set {
                this.matchedIn = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="metadataFieldName")]
        public string MetadataFieldName {
            get {
                return this.metadataFieldName;
            }
            set {
                this.metadataFieldName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="startIndex")]
        public System.Nullable<int> StartIndex {
            get {
                return this.startIndex;
            }
            set {
                this.startIndex = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="endIndex")]
        public System.Nullable<int> EndIndex {
            get {
                return this.endIndex;
            }
            set {
                this.endIndex = value;
            }
        }
    }
    
    /// <summary>
    /// One entry in a search result list: entity id, directory path with an optional directory id,
    /// item name, hits, result type code, and an optional computed metric and state. DirectoryId is
    /// nullable while EntityId is not, so an entry can lack a directory id but never an entity id.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogSearchResultDto
    {
        private System.Guid entityId;
        
        private string directoryPath;
        
        private System.Nullable<System.Guid> directoryId;
        
        private string catalogItemName;
        
        /// <summary>
        /// A List rather than an array, so hits can be appended after construction. It starts null,
        /// unlike Items in CatalogSearchResultsDto, and the getter returns the live list.
        /// </summary>
        private System.Collections.Generic.List<CatalogSearchHitDto> searchHits;
        
        private string resultTypeCode;
        
        /// <summary>
        /// Metric and state here use the computed DTO types, not the CatalogMetricDto and
        /// CatalogStateDto that CatalogResultDto holds.
        /// </summary>
        private CatalogComputedMetricDto metric;
        
        private CatalogComputedStateDto state;
        
        public CatalogSearchResultDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="entityId")]
        public System.Guid EntityId {
            get {
                return this.entityId;
            }
            set {
                this.entityId = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="directoryPath")]
        public string DirectoryPath {
            get {
                return this.directoryPath;
            }
            set {
                this.directoryPath = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="directoryId")]
        public System.Nullable<System.Guid> DirectoryId {
            get {
                return this.directoryId;
            }
            set {
                this.directoryId = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="catalogItemName")]
        public string CatalogItemName {
            get {
                return this.catalogItemName;
            }
            set {
                this.catalogItemName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="searchHits")]
        public System.Collections.Generic.List<CatalogSearchHitDto> SearchHits {
            get {
                return this.searchHits;
            }
            set {
                this.searchHits = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="resultTypeCode")]
        public string ResultTypeCode {
            get {
                return this.resultTypeCode;
            }
            set {
                this.resultTypeCode = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="metric")]
        public CatalogComputedMetricDto Metric {
            get {
                return this.metric;
            }
            set {
                this.metric = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="state")]
        public CatalogComputedStateDto State {
            get {
                return this.state;
            }
            set {
                this.state = value;
            }
        }
    }
    
    /// <summary>
    /// One page of search results with a total count and a HasMore flag. All three members are set
    /// independently; nothing derives one from another. For example, Items.Count can be 20 while
    /// TotalItemsCount is 57 and HasMore is true, or any other combination the producer sends.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogSearchResultsDto
    {
        private int totalItemsCount;
        
        private bool hasMore;
        
        /// <summary>
        /// Initialized to an empty list, so a newly constructed instance accepts Items.Add without
        /// a null check. DataContractSerializer creates objects without running field initializers,
        /// so after that kind of deserialization Items is null when the payload omits it. The
        /// setter also accepts null.
        /// </summary>
        private System.Collections.Generic.List<CatalogSearchResultDto> items = new System.Collections.Generic.List<CatalogSearchResultDto>();
        
        public CatalogSearchResultsDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="items")]
        public System.Collections.Generic.List<CatalogSearchResultDto> Items {
            get {
                return this.items;
            }
            set {
                this.items = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="totalItemsCount")]
        public int TotalItemsCount {
            get {
                return this.totalItemsCount;
            }
            set {
                this.totalItemsCount = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="hasMore")]
        public bool HasMore {
            get {
                return this.hasMore;
            }
            set {
                this.hasMore = value;
            }
        }
    }
    
    /// <summary>
    /// A state definition: a ValuePath plus an array of rules. The rules keep the order they were
    /// given in; this class does not evaluate them or choose among them.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogStateDto
    {
        private string valuePath;
        
        private CatalogStateRuleDto[] rules;
        
        public CatalogStateDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="valuePath")]
        public string ValuePath {
            get {
                return this.valuePath;
            }
            set {
                this.valuePath = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="rules")]
        public CatalogStateRuleDto[] Rules {
            get {
                return this.rules;
            }
            set {
                this.rules = value;
            }
        }
    }
    
    /// <summary>
    /// Maps a meaning Key to a display name and a color. Color is free text, and no color format is
    /// checked here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogStateMeaningDto
    {
        private string key;
        
        private string displayName;
        
        private string color;
        
        public CatalogStateMeaningDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="key")]
        public string Key {
            get {
                return this.key;
            }
            set {
                this.key = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="displayName")]
        public string DisplayName {
            get {
                return this.displayName;
            }
            set {
                this.displayName = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="color")]
        public string Color {
            get {
                return this.color;
            }
            set {
                this.color = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps the meanings array in an object under the key "meanings" rather than exposing a bare
    /// array. The array is null until set, and entries with duplicate Key values are not rejected.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogStateMeaningsListDto
    {
        private CatalogStateMeaningDto[] meanings;
        
        public CatalogStateMeaningsListDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="meanings")]
        public CatalogStateMeaningDto[] Meanings {
            get {
                return this.meanings;
            }
            set {
                this.meanings = value;
            }
        }
    }
    
    /// <summary>
    /// One rule: a predicate string, a comparison value and a meaning key. All three are strings,
    /// so Value stays text even when it holds a number, and nothing here checks that MeaningKey
    /// matches the Key of any CatalogStateMeaningDto.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogStateRuleDto
    {
        private string predicate;
        
        private string ruleValue;
        
        private string meaningKey;
        
        public CatalogStateRuleDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="predicate")]
        public string Predicate {
            get {
                return this.predicate;
            }
            set {
                this.predicate = value;
            }
        }
        
        /// <summary>
        /// Serialized as "value", while the backing field is named ruleValue.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name="value")]
        public string Value {
            get {
                return this.ruleValue;
            }
            set {
                this.ruleValue = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="meaningKey")]
        public string MeaningKey {
            get {
                return this.meaningKey;
            }
            set {
                this.meaningKey = value;
            }
        }
    }
    
    /// <summary>
    /// A name/value pair for a rendered Tableau filter, with both parts stored as strings. The
    /// class performs no escaping or encoding on either one.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class CatalogTableauRenderedFilterDto
    {
        private string name;
        
        private string filterValue;
        
        public CatalogTableauRenderedFilterDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="value")]
        public string Value {
            get {
                return this.filterValue;
            }
            set {
                this.filterValue = value;
            }
        }
    }
    
    /// <summary>
    /// Records who certified an item, a signature string and an expiry. ExpiresUTC is a string, not
    /// a DateTime, so parsing and time-zone handling are left to whoever reads it. The class is not
    /// sealed, so it can be subclassed.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CatlogCertifificationRecord
    {
        private string certifiedBy;
        
        /// <summary>
        /// An opaque string; nothing in this class relates it to CertifiedBy or ExpiresUTC.
        /// </summary>
        private string signature;
        
        private string expiresUTC;
        
        public CatlogCertifificationRecord() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="certifiedBy")]
        public string CertifiedBy {
            get {
                return this.certifiedBy;
            }
            set {
                this.certifiedBy = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="signature")]
        public string Signature {
            get {
                return this.signature;
            }
            set {
                this.signature = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="expiresUTC")]
        public string ExpiresUTC {
            get {
                return this.expiresUTC;
            }
            set {
                this.expiresUTC = value;
            }
        }
    }
    
    /// <summary>
    /// Carries a single causality id string; both computation notification classes below reference
    /// this type.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CausalityDto
    {
        private string causalityId;
        
        public CausalityDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="causalityId")]
        public string CausalityId {
            get {
                return this.causalityId;
            }
            set {
                this.causalityId = value;
            }
        }
    }
    
    /// <summary>
    /// One allowlist entry pairing a host with a certificate fingerprint. Both are raw strings, and
    /// neither host case nor fingerprint format (separators or letter case) is normalized here, so
    /// matching depends entirely on how the consumer compares them.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CertificatesAllowlistItemDto
    {
        private string host;
        
        private string fingerprint;
        
        public CertificatesAllowlistItemDto() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="host")]
        public string Host {
            get {
                return this.host;
            }
            set {
                this.host = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="fingerprint")]
        public string Fingerprint {
            get {
                return this.fingerprint;
            }
            set {
                this.fingerprint = value;
            }
        }
    }
    
    /// <summary>
    /// Payload for a computation that appeared in a named space, carrying the computation item and
    /// its causality. Unlike the DTOs above, it has no DataContract or DataMember attributes, so no
    /// wire names are fixed here. Json.NET, for example, would serialize its public properties
    /// under their C# names unless the caller's settings change casing.
    /// </summary>
    public sealed class ComputationAppearedNotification
    {
        private string spaceName;
        
        /// <summary>
        /// Holds the full computation item, whereas ComputationDisappearedNotification identifies
        /// the computation only by an id string.
        /// </summary>
        private SignalRComputationItemDto computation;
        
        private CausalityDto causality;
        
        public ComputationAppearedNotification() {
        }
        
        public string SpaceName {
            get {
                return this.spaceName;
            }
            set {
                this.spaceName = value;
            }
        }
        
        public SignalRComputationItemDto Computation {
            get {
                return this.computation;
            }
            set {
                this.computation = value;
            }
        }
        
        public CausalityDto Causality {
            get {
                return this.causality;
            }
            set {
                this.causality = value;
            }
        }
    }
    
    /// <summary>
    /// The counterpart for a computation that went away: it names the computation only by its
    /// ComputationId string and adds an EventSource. Like ComputationAppearedNotification, it has
    /// no serialization attributes.
    /// </summary>
    public sealed class ComputationDisappearedNotification
    {
        private string spaceName;
        
        private string computationId;
        
        private EventSourceDto eventSource;
        
        private CausalityDto causality;
        
        public ComputationDisappearedNotification() {
        }
        
        public string SpaceName {
            get {
                return this.spaceName;
            }
            set {
                this.spaceName = value;
            }
        }
        
        public string ComputationId {
            get {
                return this.computationId;
            }
            set {
                this.computationId = value;
            }
        }
        
        public EventSourceDto EventSource {
            get {
                return this.eventSource;
            }
            set {
                this.eventSource = value;
            }
        }
        
        public CausalityDto Causality {
            get {
                return this.causality;
            }
            set {
                this.causality = value;
            }
        }
    }
    
    /// <summary>
    /// Feature flags for computations, currently a single bool that reads as false when not set.
    /// The property uses Json.NET's JsonProperty instead of DataMember. Json.NET treats
    /// JsonProperty as opting the member in even on a DataContract class, so Json.NET writes and
    /// reads it under the key "useCausalityId".
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ComputationFeaturesDto
    {
        private bool useCausalityId;
        
        public ComputationFeaturesDto() {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("useCausalityId")]
        public bool UseCausalityId {
            get {
                return this.useCausalityId;
            }
            set {
                this.useCausalityId = value;
            }
        }
    }
}
