namespace Morph.Server.Dto.V1.Tasks.RetryOnFailure;

public enum TaskOnFailureRetryTypeDto
{
    None,
    NoRetry,
    Retry,
    NTimesEqualInterval,
    BySpecifiedCountAndDelay
}
