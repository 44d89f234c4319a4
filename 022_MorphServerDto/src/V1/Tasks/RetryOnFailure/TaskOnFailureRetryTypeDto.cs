namespace Morph.Server.Dto.V1.Tasks.RetryOnFailure;

/// <summary>
/// The two retry rules of a task (the task model's NoRetry and NTimesEqualIntervalRetry), as the task DTO builder writes
/// them; the validators read the same two under their other names.
/// </summary>
public enum TaskOnFailureRetryTypeDto
{
    NoRetry,
    NTimesEqualInterval,
    None = NoRetry,
    Retry = NTimesEqualInterval,
    BySpecifiedCountAndDelay = NTimesEqualInterval
}
