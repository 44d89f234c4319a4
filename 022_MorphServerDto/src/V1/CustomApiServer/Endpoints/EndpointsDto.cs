/*
 * Data-transfer types for a server's HTTP API: custom API and OData endpoints (configuration,
 * create and update requests, status, metrics), captured request samples, API credentials, and
 * catalog computations with their states. Request types carry DataAnnotations attributes, and one
 * type adds cross-field checks through IValidatableObject. Status and state types share one
 * pattern: a wrapper writes a "type" property computed from a polymorphic Data object, and that
 * object's own Type is marked JsonIgnore, so the discriminator appears once, beside "data". The
 * wrappers keep no shared state. The only ordering rule is that Data must be set before Type is
 * read or the wrapper is serialized.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Morph.Server.Dto.Validators;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.Events;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.Dto.V1.Tasks.Parameters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Read shape of an endpoint's common settings, with explicit camelCase JSON names; the OData
    /// configuration type derives from it and adds a data file path and columns.
    /// </summary>
    public abstract class EndpointConfigurationDtoBase
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("endpointName")]
        public string? EndpointName { get; set; }

        [JsonProperty("urlPath")]
        public string? UrlPath { get; set; }
    }

    /// <summary>
    /// Update requests carry no JsonProperty names. Enabled is a plain bool, so a request that
    /// leaves it out keeps false rather than null.
    /// </summary>
    public abstract class EndpointConfigurationUpdateRequestDtoBase
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names by default, and the length
        /// attributes bound it to 1..80 characters, so "a" passes while an 81-character name fails
        /// with the maximum-length message.
        /// </summary>
        [Required(ErrorMessage = "The Endpoint name field is required.")]
        [MinLength(1, ErrorMessage = "The Endpoint name field is required.")]
        [MaxLength(80, ErrorMessage = "Endpoint name maximum length exceeded (80 chars).")]
        [FileName]
        public string? EndpointName { get; set; }

        /// <summary>
        /// Only presence and non-emptiness are checked here; the path has no length limit or format
        /// rule in this type.
        /// </summary>
        [Required]
        [MinLength(1)]
        public string? UrlPath { get; set; }
    }

    /// <summary>
    /// Create requests make Enabled a bool?, so an omitted value stays null and is not confused
    /// with false.
    /// </summary>
    public abstract class EndpointCreateRequestDtoBase
    {
        public bool? Enabled { get; set; }

        /// <summary>
        /// The name has no Required attribute, and MaxLength treats null as valid, so a create
        /// request may omit the name, while a supplied name over 80 characters fails.
        /// </summary>
        [FileName]
        [MaxLength(80, ErrorMessage = "Endpoint name maximum length exceeded (80 chars).")]
        
        public string? EndpointName { get; set; }

        public string? UrlPath { get; set; }
    }

    /// <summary>
    /// Describes one method of an endpoint: a module name, an HTTP method string and the bindings
    /// that feed the module's parameters.
    /// </summary>
    public sealed class EndpointMethodDto
    {
        [MaxLength(200)]
        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }

        /// <summary>
        /// The method must be 1..20 characters; this type does not restrict it to a list of verbs.
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(20)]
        [JsonProperty("httpMethod")]
        public string HttpMethod { get; set; }

        /// <summary>
        /// MinLength(0) accepts any array length, and MinLength treats null as valid, so neither an
        /// empty nor a missing bindings array fails here.
        /// </summary>
        [MinLength(0)]
        [JsonProperty("parameterBindings")]
        public ModuleParameterBindingDto[] ParameterBindings { get; set; }
    }

    /// <summary>
    /// Every field is nullable, so an unknown count or time serializes as null inside this object.
    /// ODataEndpointDto leaves out the whole object when it is null.
    /// </summary>
    public class EndpointMetricsDto
    {
        [JsonProperty("last24H")]
        public long? Last24H { get; set; }

        [JsonProperty("lastRequest")]
        public DateTime? LastRequest { get; set; }

        [JsonProperty("lastFailure")]
        public DateTime? LastFailure { get; set; }
    }

    /// <summary>
    /// Generic list wrapper; Values has no JsonProperty name, so its JSON key follows the
    /// serializer's settings. The subclasses below fix T for API-server and OData endpoints.
    /// </summary>
    public abstract class EndpointsListDto<T>
    {
        public T[]? Values { get; set; }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    public class ApiServerEndpointsListDto : EndpointsListDto<ApiServerEndpointDto>
    {

    }

    public class ODataEndpointsListDto : EndpointsListDto<ODataEndpointDto>
    {

    }

    /// <summary>
    /// Wraps a status for output, e.g. an Error status with one item serializes as
    /// {"type":"error","data":{"errors":[...]}}. The constructor rejects null, so a freshly built
    /// wrapper always has data to read Type from.
    /// </summary>
    public class ApiEndpointStatusDto
    {
        [JsonProperty("type")]
        public string Type => this.Data.Type;

        [JsonProperty("data")]
        public ApiEndpointStatusDataDto Data { get; set; }

        public ApiEndpointStatusDto(ApiEndpointStatusDataDto data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }
    }

    /// <summary>
    /// Disabled and Configured carry nothing but their type string; Error also carries its list of
    /// error items. These status strings are lowercase.
    /// </summary>
    public abstract class ApiEndpointStatusDataDto
    {
        [JsonIgnore]
        public abstract string Type { get; }

        public class Disabled : ApiEndpointStatusDataDto
        {
            public override string Type => "disabled";
        }

        public class Configured : ApiEndpointStatusDataDto
        {
            public override string Type => "configured";
        }

        public class Error : ApiEndpointStatusDataDto
        {
            public override string Type => "error";

            [JsonProperty("errors")]
            public ApiEndpointStatusErrorItemDto[] Errors { get; set; }

            /// <summary>
            /// Null is rejected, but an empty array is accepted and gives an error status with zero
            /// items.
            /// </summary>
            public Error(ApiEndpointStatusErrorItemDto[] errors)
            {
                Errors = errors ?? throw new ArgumentNullException(nameof(errors));
            }
        }
    }

    /// <summary>
    /// One error: readable text plus a typed payload. errorType is read from the payload, so a
    /// ConflictingURLPath payload yields "errorType":"ConflictingURLPath" next to
    /// "errorData":{"endpoints":[...]}.
    /// </summary>
    public class ApiEndpointStatusErrorItemDto
    {
        [JsonProperty("errorText")]
        public string ErrorText { get; set; }

        [JsonProperty("errorType")]
        public string ErrorType => this.ErrorData.Type;

        [JsonProperty("errorData")]
        public EndpointStatusErrorTypeDataDto ErrorData { get; set; }

        public ApiEndpointStatusErrorItemDto(string errorText, EndpointStatusErrorTypeDataDto errorData)
        {
            // Both arguments are checked, so ErrorType can read ErrorData.Type on a newly built
            // item.
            ErrorText = errorText ?? throw new ArgumentNullException(nameof(errorText));
            ErrorData = errorData ?? throw new ArgumentNullException(nameof(errorData));
        }
    }

    /// <summary>
    /// Error payload variants; their type strings are PascalCase, unlike the lowercase status
    /// strings. Their get-only properties still serialize because they carry JsonProperty.
    /// </summary>
    public abstract class EndpointStatusErrorTypeDataDto
    {
        [JsonIgnore]
        public abstract string Type { get; }

        public class ConflictingURLPath : EndpointStatusErrorTypeDataDto
        {
            [JsonProperty("endpoints")]
            public ApiEndpointRefDto[] Endpoints { get; }

            /// <summary>
            /// The referenced endpoints are required; null throws, while an empty array is
            /// accepted.
            /// </summary>
            public ConflictingURLPath(ApiEndpointRefDto[] endpoints) : base()
            {
                this.Endpoints = endpoints ?? throw new ArgumentNullException(nameof(endpoints));
            }

            public override string Type => "ConflictingURLPath";
        }

        public class MethodCompilationError : EndpointStatusErrorTypeDataDto
        {
            [JsonProperty("httpMethod")]
            public string HttpMethod { get; }

            /// <summary>
            /// The HTTP method string is required; null throws, while an empty string is accepted.
            /// </summary>
            public MethodCompilationError(string httpMethod)
            {
                this.HttpMethod = httpMethod ?? throw new ArgumentNullException(nameof(httpMethod));
            }

            public override string Type => "MethodCompilationError";
        }

        public class Generic : EndpointStatusErrorTypeDataDto
        {
            public override string Type => "Generic";
        }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Binds one module parameter, named in 1..1000 characters, to a source; Required on
    /// BindingSource rejects a missing source.
    /// </summary>
    public sealed class ModuleParameterBindingDto
    {
        [Required]
        [MinLength(1)]
        [MaxLength(1000)]
        [JsonProperty("parameterName")]
        public string ParameterName { get; set; }

        [Required]
        [JsonProperty("bindingSource")]
        public ModuleParameterBindingSourceDto BindingSource { get; set; }
    }

    public sealed class ModuleParameterBindingSourceDto : IValidatableObject
    {
        /// <summary>
        /// StringEnumConverter writes the enum by member name rather than by number, and reads
        /// names back.
        /// </summary>
        [JsonProperty("bindingSourceType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ModuleParameterBindingSourceTypeDto BindingSourceType { get; set; }

        [MaxLength(4000)]
        [JsonProperty("value")]
        public string? Value { get; set; }

        /// <summary>
        /// Cross-field check: the UrlSegment and RequestHeader sources need a non-empty Value
        /// naming the segment or header. Example: UrlSegment with Value null yields one result,
        /// "Url path parameter name required", tied to Value; RequestHeader with "" yields the
        /// header message. Any other source type yields nothing whatever Value holds. A whitespace
        /// value such as " " passes because only null and empty are tested. At most one result
        /// comes back, since a source has one type.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (BindingSourceType == ModuleParameterBindingSourceTypeDto.UrlSegment && String.IsNullOrEmpty(Value))
            {
                yield return new ValidationResult("Url path parameter name required", [nameof(Value)]);
            }

            if (BindingSourceType == ModuleParameterBindingSourceTypeDto.RequestHeader && String.IsNullOrEmpty(Value))
            {
                yield return new ValidationResult("Header parameter name required", [nameof(Value)]);
            }
        }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Column type list for an OData dataset. IsNullable is a plain bool, so it reads as false when
    /// absent.
    /// </summary>
    public class ODataDatasetColumnTypesDto
    {
        [JsonProperty("columns")]
        public ODataDatasetColumnTypeDto[]? Columns { get; set; }
    }

    public class ODataDatasetColumnTypeDto
    {
        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("isNullable")]
        public bool IsNullable { get; set; }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Holds only the dataset's column names, without types.
    /// </summary>
    public class ODataDatasetInfoDto
    {
        [JsonProperty("columns")]
        public string[]? Columns { get; set; }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    public class ODataEndpointConfigurationDto : EndpointConfigurationDtoBase
    {
        [JsonProperty("dataFilePath")]
        public string? DataFilePath { get; set; }

        [JsonProperty("columns")]
        public UpdateODataColumnDto[]? Columns { get; set; }
    }

    /// <summary>
    /// Inherits the name and URL path validation; DataFilePath and Columns have no attributes, so
    /// null passes.
    /// </summary>
    public class ODataEndpointConfigurationUpdateRequestDto : EndpointConfigurationUpdateRequestDtoBase
    {
        public string? DataFilePath { get; set; }
        public UpdateODataColumnDto[]? Columns { get; set; }
    }

    /// <summary>
    /// Nothing here is required: the base has no Required attributes and these two fields have none
    /// either.
    /// </summary>
    public class ODataEndpointCreateRequestDto : EndpointCreateRequestDtoBase
    {
        public string? DataFilePath { get; set; }
        public UpdateODataColumnDto[]? Columns { get; set; }
    }

    /// <summary>
    /// Full read model of an OData endpoint. Columns and Metrics are dropped from the JSON when
    /// null, while the other fields are written even as null.
    /// </summary>
    public class ODataEndpointDto
    {
        [JsonProperty("endpointId")]
        public string? EndpointId { get; set; }

        [JsonProperty("publicUrl")]
        public ApiEndpointPublicUrlDto? PublicUrl { get; set; }

        [JsonProperty("status")]
        public ODataEndpointStatusDto? Status { get; set; }

        [JsonProperty("configuration")]
        public ODataEndpointConfigurationDto? Configuration { get; set; }

        [JsonProperty("columns", NullValueHandling = NullValueHandling.Ignore)]
        public ODataColumnDto[]? Columns { get; set; }

        [JsonProperty("metrics", NullValueHandling = NullValueHandling.Ignore)]
        public EndpointMetricsDto? Metrics { get; set; }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Same wrapper pattern as ApiEndpointStatusDto, but its variants are disabled, enabled and
    /// error, and an error carries a single text instead of a list of items.
    /// </summary>
    public class ODataEndpointStatusDto
    {
        [JsonProperty("type")]
        public string Type => this.Data.Type;

        [JsonProperty("data")]
        public ODataEndpointStatusDataDto Data { get; set; }

        public ODataEndpointStatusDto(ODataEndpointStatusDataDto data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }
    }

    public abstract class ODataEndpointStatusDataDto
    {
        [JsonIgnore]
        public abstract string Type { get; }

        public class Disabled : ODataEndpointStatusDataDto
        {
            public override string Type => "disabled";
        }

        public class Enabled : ODataEndpointStatusDataDto
        {
            public override string Type => "enabled";
        }

        public class Error : ODataEndpointStatusDataDto
        {
            public override string Type => "error";

            [JsonProperty("errorText")]
            public string ErrorText { get; set; }

            /// <summary>
            /// Null text throws; an empty string is accepted.
            /// </summary>
            public Error(string errorText)
            {
                ErrorText = errorText ?? throw new ArgumentNullException(nameof(errorText));
            }
        }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.EndpointsBatchOperations
{
    public class EndpointBatchDeleteRequestDto
    {
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples
{
    /// <summary>
    /// None of these fields has a JsonProperty name, so their JSON keys follow the serializer's
    /// settings.
    /// </summary>
    public class ApiEndpointRequestSampleDetailsDto
    {
        public string? HttpMethod { get; set; }

        public string? Url { get; set; }

        public string? UrlSegment { get; set; }
    }

    /// <summary>
    /// One captured request. RequestId, RequestDateUtc and Result are always written; every other
    /// field is dropped when null, so a minimal sample serializes with just those three.
    /// </summary>
    public class ApiEndpointRequestSampleDto
    {
        public string? RequestId { get; set; }

        public DateTime RequestDateUtc { get; set; }

        public ApiEndpointRequestResultTypeDto Result { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ApiEndpointRequestSampleDetailsDto? Details { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? RequestBody { get; set; }

        /// <summary>
        /// A bool? keeps "not reported" (null, omitted) apart from false, which is written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? RequestBodyWasTruncated { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UrlQueryParameterDto[]? UrlQueryParameters { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public HeaderDto[]? RequestHeaders { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AssignedModuleParameterDto[]? AssignedParameters { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RunSessionInputDataRecordsSetDto? RunSessionInputData { get; set; }
    }

    public class ApiEndpointSamplePopulateDataDto
    {
    }

    public class ApiEndpointRequestSamplesListDto
    {
        public string? EndpointId { get; set; }
        /// <summary>
        /// Defaults to an empty array, so a list with no samples serializes as [] rather than null.
        /// </summary>
        public ApiEndpointRequestSampleDto[] Requests { get; set; } = [];
    }

    public class AssignedModuleParameterDto
    {
        public string? Name { get; set; }

        public string? Value { get; set; }

        /// <summary>
        /// Reuses the endpoint binding source type, so its enum is written by name here as well,
        /// through the converter attribute on that type's property.
        /// </summary>
        public Morph.Server.Dto.V1.CustomApiServer.Endpoints.ModuleParameterBindingSourceDto? BindingSource { get; set; }
    }

    public class HeaderDto
    {
        
        public string? Name { get; set; }

        public string? Value { get; set; }
    }

    public class RunSessionInputDataRecordDto
    {
        public string Key { get; set; }
        /// <summary>
        /// Items defaults to empty, so a record without values serializes as an empty array.
        /// </summary>
        public RunSessionInputValueItemDto[] Items { get; set; } = [];
    }

    public class RunSessionInputDataRecordsSetDto
    {
        /// <summary>
        /// Starts empty, so a set without records serializes as [].
        /// </summary>
        public RunSessionInputDataRecordDto[] Records { get; set; } = [];
    }

    public class RunSessionInputValueItemDto
    {
        public string? Name { get; set; }

        public string? Value { get; set; }
    }

    public class UrlQueryParameterDto
    {
        public string? Name { get; set; }

        public string? Value { get; set; }
    }
}

namespace Morph.Server.Dto.V1.CustomApiServer.Credentials
{
    /// <summary>
    /// Name must be 1..200 characters of ASCII letters, digits and spaces: "Sales key 2" passes,
    /// while "sales-key" fails with the allowed-characters message. The pattern alone would accept
    /// "", so Required and MinLength catch an empty name.
    /// </summary>
    public sealed class ApiCredentialCreateRequestDto
    {
        [JsonProperty("name")]
        [Required]
        [MinLength(1)]
        [MaxLength(200)]
        [RegularExpression("^[0-9a-zA-Z ]*$", ErrorMessage = "Only a-z A-Z 0-9 and space allowed")]
        public string? Name { get; set; }

        [JsonProperty("notes")]
        [MaxLength(4000)]
        public string? Notes { get; set; }
    }

    /// <summary>
    /// The generated value is returned beside the item, not inside it; ApiCredentialItemDto has no
    /// field for it.
    /// </summary>
    public sealed class ApiCredentialCreateResponseDto
    {
        [JsonProperty("item")]
        public ApiCredentialItemDto? Item { get; set; }

        [JsonProperty("generatedValue")]
        public string? GeneratedValue { get; set; }
    }

    /// <summary>
    /// CreatedOn is a non-nullable DateTime and is always written; LastUsed and ValidUntil are
    /// nullable and are written as null when unset.
    /// </summary>
    public sealed class ApiCredentialItemDto
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("keyPrefix")]
        public string? KeyPrefix { get; set; }

        [JsonProperty("notes")]
        public string? Notes { get; set; }

        [JsonProperty("createdOn")]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("lastUsed")]
        public DateTime? LastUsed { get; set; }

        [JsonProperty("validUntil")]
        public DateTime? ValidUntil { get; set; }
    }

    public sealed class ApiServerCredentialsListDto
    {
        [JsonProperty("values")]
        public ApiCredentialItemDto[]? Values { get; set; }
    }
}

namespace Morph.Server.Dto.V1.Computations
{
    /// <summary>
    /// CatalogParameters starts as an empty list, so callers can add parameters without a null
    /// check. ComputationToReplace is capped at 100 characters and CausalityId at 80; the other
    /// strings have no length limit here.
    /// </summary>
    public class CatalogEntityStartRequestDto
    {
        public List<SerializedParameterDto> CatalogParameters { get; set; } = new List<SerializedParameterDto>();

        [NotEmpty]
        public Guid CatalogEntityId { get; set; }
        public Guid? CatalogCommandId { get; set; }
        public string? QueryXml { get; set; }

        [MaxLength(100)]
        public string? ComputationToReplace { get; set; }

        [MaxLength(80)]
        public string? CausalityId { get; set; }

        public string? InputDatasetTicket { get; set; }

        /// <summary>
        /// Links computation with specific context (CRM or remote call that started the computation) so the updates to
        /// the context could be received and processed further. Updates can include projects created, etc.
        /// </summary>
        public string? UploadContextId { get; set; }
    }

    /// <summary>
    /// Common fields of a computation list item. ReplacedComputationId and Icon are dropped when
    /// null, and the rest are written even as null. State wraps the polymorphic state data defined
    /// below.
    /// </summary>
    public abstract class ComputationItemBaseDto
    {
        [JsonProperty("computationId")]
        public string? ComputationId { get; set; }
        
        [JsonProperty("replacedComputationId", NullValueHandling = NullValueHandling.Ignore)]
        public string? ReplacedComputationId { get; set; }
        
        [JsonProperty("displayName")]
        public string? DisplayName { get; set; }

        [JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
        public string? Icon { get; set; }

        [JsonProperty("startTimestamp")]
        public DateTime StartTimestamp { get; set; }

        [JsonProperty("spaceName")]
        public string? SpaceName { get; set; }

        [JsonProperty("projectDetails")]
        public ProjectDetailsInfoDto? ProjectDetails { get; set; }

        [JsonProperty("state")]
        public ComputationStateDto? State { get; set; }

        [JsonProperty("statusText")]
        public string? StatusText { get; set; }
        
        [JsonProperty("initiatorContext")]
        public InitiatorContextDto? InitiatorContext { get; set; }

        [JsonProperty("eventSource")]
        public EventSourceDto? EventSource { get; set; }

        [JsonProperty("totalWarnings")]
        public int TotalWarnings { get; set; }
        
        [JsonProperty("totalStatuses")]
        public int TotalStatuses { get; set; }

        [JsonProperty("logicalClock")]
        public long LogicalClock { get; set; }
    }

    public sealed class ComputationItemDto : ComputationItemBaseDto
    {

    }

    //Used by the journal functionality. Please don't forget to review the journal function if you are making any changes here.
    public sealed class ComputationExtendedItemDto : ComputationItemBaseDto
    {
        /// <summary>
        /// Adds statuses, warnings and parameters; unlike the base's omitted fields, these are
        /// written as null when unset.
        /// </summary>
        [JsonProperty("statuses")]
        public StatusesCollectionItemDto[]? Statuses { get; set; }

        [JsonProperty("warnings")]
        public WarningsCollectionItemDto[]? Warnings { get; set; }

        [JsonProperty("parameters")]
        public SerializedParameterDto[]? Parameters { get; set; }
    }

    public class ComputationsListResponseDto
    {
        /// <summary>
        /// Typed as the base, but Newtonsoft writes each element by its runtime type, so extended
        /// items in the same array also emit their statuses, warnings and parameters. Defaults to
        /// an empty array.
        /// </summary>
        [JsonProperty("values")]
        public ComputationItemBaseDto[] Values { get; set; } = [];
    }

    /// <summary>
    /// State variants of a computation. Variants without fields serialize their data as {}.
    /// Finished, Success, Canceled and Failed carry a FinishTimestamp, and Success, Canceled and
    /// Failed also carry a journal entry id.
    /// </summary>
    public abstract class ComputationStateDataDto
    {
        [JsonIgnore]
        public abstract string Type { get; }

        public sealed class Starting : ComputationStateDataDto
        {
            public override string Type => "starting";
        }

        /// <summary>
        /// Fetching the datasets from other systems before starting the computation.
        /// </summary>
        public class PullingUploads : ComputationStateDataDto
        {
            public override string Type => "pullingUploads";
        }

        public sealed class Quarantining : ComputationStateDataDto
        {
            public override string Type => "quarantining";
        }

        /// <summary>
        /// Communicating the upload data to the project container.
        /// </summary>
        public sealed class TransferringUploads : ComputationStateDataDto
        {
            public override string Type => "transferringUploads";
        }

        public sealed class Running : ComputationStateDataDto
        {
            public override string Type => "running";
        }

        public sealed class Retrying : ComputationStateDataDto
        {
            public override string Type => "retrying";
        }

        public sealed class Stopping : ComputationStateDataDto
        {
            public override string Type => "stopping";
        }

        public sealed class Finished : ComputationStateDataDto
        {
            [JsonProperty("resultObtainingToken")]
            public string? ResultObtainingToken { get; }

            [JsonProperty("finishTimestamp")]
            public DateTime FinishTimestamp { get; }

            public override string Type => "finished";

            /// <summary>
            /// Stores both values as given; a null token is allowed and is written as null.
            /// </summary>
            public Finished(string? resultObtainingToken, DateTime finishTimestamp)
            {
                ResultObtainingToken = resultObtainingToken;
                FinishTimestamp = finishTimestamp;
            }
        }
        
        public sealed class Success : ComputationStateDataDto
        {
            [JsonProperty("journalEntryId")]
            public string? JournalEntryId { get; }

            [JsonProperty("value")]
            public string? Value { get; }

            [JsonProperty("dataType")]
            public string? DataType { get; }

            /// <summary>
            /// Rows, Cols, ItemType and TrackingId are dropped when null, while JournalEntryId,
            /// Value and DataType are written even as null. For example, a Success built with null
            /// rows and cols has no "rows" or "cols" key.
            /// </summary>
            [JsonProperty("rows", NullValueHandling = NullValueHandling.Ignore)]
            public int? Rows { get; }

            [JsonProperty("cols", NullValueHandling = NullValueHandling.Ignore)]
            public int? Cols { get; }

            [JsonProperty("itemType", NullValueHandling = NullValueHandling.Ignore)]
            public string? ItemType { get; }

            [JsonProperty("trackingId", NullValueHandling = NullValueHandling.Ignore)]
            public string? TrackingId { get; }

            [JsonProperty("finishTimestamp")]
            public DateTime FinishTimestamp { get; }

            public override string Type => "success";

            public Success(string? journalEntryId, string? value, string? dataType, int? rows, int? cols, string? itemType, string? trackingId, DateTime finishTimestamp)
            {
                JournalEntryId = journalEntryId;
                Value = value;
                DataType = dataType;
                Rows = rows;
                Cols = cols;
                ItemType = itemType;
                TrackingId = trackingId;
                FinishTimestamp = finishTimestamp;
            }
        }

        public sealed class Canceled : ComputationStateDataDto
        {
            [JsonProperty("journalEntryId")]
            public string? JournalEntryId { get; }

            public override string Type => "canceled";

            [JsonProperty("finishTimestamp")]
            public DateTime FinishTimestamp { get; }

            public Canceled(string? journalEntryId, DateTime finishTimestamp)
            {
                JournalEntryId = journalEntryId;
                FinishTimestamp = finishTimestamp;
            }
        }

        public sealed class Failed : ComputationStateDataDto
        {
            [JsonProperty("journalEntryId")]
            public string? JournalEntryId { get; }

            public override string Type => "failed";

            /// <summary>
            /// Unlike the other state fields, Errors has a setter; the constructor rejects null but
            /// accepts an empty list.
            /// </summary>
            [JsonProperty("errors")]
            public List<WorkflowResultErrorInfoDto> Errors { get; set; }

            [JsonProperty("finishTimestamp")]
            public DateTime FinishTimestamp { get; }

            public Failed(string? journalEntryId, List<WorkflowResultErrorInfoDto> errors, DateTime finishTimestamp)
            {
                JournalEntryId = journalEntryId;
                Errors = errors ?? throw new ArgumentNullException(nameof(errors));
                FinishTimestamp = finishTimestamp;
            }
        }
    }

    /// <summary>
    /// Has no constructor and allows a null Data, yet Type reads Data.Type, so Data must be set
    /// before Type is read or the object is serialized. A running state gives
    /// {"type":"running","data":{}}.
    /// </summary>
    public sealed class ComputationStateDto
    {
        [JsonProperty("type")]
        public string Type => this.Data.Type;

        [JsonProperty("data")]
        public ComputationStateDataDto? Data { get; set; }
    }

    public class DismissAllMyCatalogComputationsResponseDto
    {
        [JsonProperty("affectedComputationIds")]
        public string[] AffectedComputationIds { get; set; } = [];

        /// <summary>
        /// The argument replaces the empty-array default and must not be null; an empty array is
        /// accepted.
        /// </summary>
        public DismissAllMyCatalogComputationsResponseDto(string[] affectedComputationIds)
        {
            AffectedComputationIds = affectedComputationIds ?? throw new ArgumentNullException(nameof(affectedComputationIds));
        }
    }
}
