/*
 * Filter for web-response-changed poller triggers, holding one trigger condition and validating
 * it. Validate rejects a missing condition outright, then checks only the field that the
 * condition's Type needs, reporting errors under dotted member names such as
 * "TriggerCondition.Path".
 */
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class WebResponseChangedPollerFilterDto : PollerFilterBaseDto, IValidatableObject
{
    [JsonProperty("triggerCondition")]
    public WebResponseTriggerConditionDto TriggerCondition { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (TriggerCondition == null)
        {
            yield return new ValidationResult("Trigger condition is required.", [nameof(TriggerCondition)]);
            // Stop here: every later check reads TriggerCondition's members and would throw on
            // null.
            yield break;
        }

        // Any Type value without a case here passes with no further checks.
        switch (TriggerCondition.Type)
        {
            case TriggerConditionTypeDto.HeaderChanged:
                // HeaderName is a single string; an empty string fails but whitespace such as " "
                // passes, unlike the Path and Text checks below.
                if (TriggerCondition.HeaderName == null || TriggerCondition.HeaderName.Length == 0)
                    yield return new ValidationResult(
                        "Header names are required for headers change condition.",
                        [nameof(TriggerCondition)+"."+nameof(TriggerCondition.HeaderName)]);
                break;
            // JSON and XML path conditions share one rule: a null, empty or whitespace Path fails.
            case TriggerConditionTypeDto.JsonPathChanged:
            case TriggerConditionTypeDto.XmlPathChanged:
                if (string.IsNullOrWhiteSpace(TriggerCondition.Path))
                    yield return new ValidationResult(
                        "Path is required for JSON/XML path change condition.",
                        [nameof(TriggerCondition)+"."+nameof(TriggerCondition.Path)]);
                break;
            case TriggerConditionTypeDto.TextPresence:
                if (string.IsNullOrWhiteSpace(TriggerCondition.Text))
                    yield return new ValidationResult(
                        "Text is required for text presence condition.",
                        [nameof(TriggerCondition) + "." + nameof(TriggerCondition.Text)]);
                break;
            case TriggerConditionTypeDto.StatusCodeChanged:
                // A null map counts as zero entries, so both a null and an empty map fail.
                if ((TriggerCondition.StatusCodeMap?.Count ?? 0) == 0)
                    yield return new ValidationResult(
                        "At least one status code mapping is required for status code changed condition.",
                        [nameof(TriggerCondition) + "." + nameof(TriggerCondition.StatusCodeMap)]);
                break;
            case TriggerConditionTypeDto.BodyStatusChanged:
                // BodyStatus is a nullable enum, so only an unset value fails and any member
                // passes.
                if (TriggerCondition.BodyStatus == null)
                    yield return new ValidationResult(
                        "Body status is required for body status changed condition.",
                        [nameof(TriggerCondition) + "." + nameof(TriggerCondition.BodyStatus)]);
                break;
        }
    }
}
