/*
 * Base for poller trigger create and update requests, adding a typed filter and a polling interval
 * and checking the interval through IValidatableObject.
 */
using System.ComponentModel.DataAnnotations;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public abstract class CreateOrUpdatePollerTriggerRequestBaseDto<TFilter> :
    CreateTriggerRequestBaseDto,
    IValidatableObject where TFilter : PollerFilterBaseDto
{
    public TFilter? Filter { get; set; }

    public RunTimeLimitDto.TaskTimeSpanDto? PollingInterval { get; set; }

    /// <summary>
    /// A null interval yields one error and stops there; otherwise a Value below 1 fails, so 0 is
    /// rejected and 1 passes.
    /// </summary>
    public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (PollingInterval is null)
        {
            yield return new ValidationResult("Polling interval is required.",
                [nameof(PollingInterval)]);

            yield break;
        }

        if (PollingInterval.Value < 1)
            yield return new ValidationResult("Polling interval must be greater than zero.",
                [nameof(PollingInterval)]);
    }
}
