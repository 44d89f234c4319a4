/*
 * Request body for creating a web-response-changed poller trigger, carrying the connector, URL
 * mode, HTTP method, path and body. Validate first yields every base-class result, then adds
 * checks that depend on UrlMode: connector mode needs a connector name, and full-URL mode needs a
 * request path. The update request reuses this shape and these rules unchanged.
 */
using System.ComponentModel.DataAnnotations;

using Morph.Server.Dto.V1.Tasks.RunTimeLimit;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public class CreateWebResponseChangedPollerTriggerRequestDto : CreateOrUpdatePollerTriggerRequestBaseDto<
    WebResponseChangedPollerFilterDto>
{
    [JsonProperty("connectorName")]
    [MaxLength(1000)]
    public string ConnectorName { get; set; }

    [JsonProperty("urlMode")]
    public UrlModeDto UrlMode { get; set; }

    [JsonProperty("requestMethod")]
    public WebRequestMethodDto RequestMethod { get; set; }

    [JsonProperty("requestPath")]
    [MaxLength(2000)]
    public string RequestPath { get; set; }

    [JsonProperty("requestBody")]
    [MaxLength(10000)]
    public string RequestBody { get; set; }

    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Base results come first, so callers see the generic errors before the URL-mode ones.
        foreach (var result in base.Validate(validationContext))
            yield return result;

        if (UrlMode == UrlModeDto.Connector && string.IsNullOrWhiteSpace(ConnectorName))
        {
            yield return new ValidationResult(
                "Connector name is required when base URL source is 'connector'.",
                [nameof(ConnectorName)]);
        }

        // A whitespace-only path counts as missing, e.g. "  " in fullUrl mode yields an error on
        // RequestPath.
        if (UrlMode == UrlModeDto.FullUrl && string.IsNullOrWhiteSpace(RequestPath))
        {
            yield return new ValidationResult(
                "Request path is required when base URL source is 'fullUrl'.",
                [nameof(RequestPath)]);
        }
    }
}

public sealed class UpdateWebResponseChangedPollerTriggerRequestDto : CreateWebResponseChangedPollerTriggerRequestDto;
