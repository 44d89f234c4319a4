/*
 * Per-request settings for the API error handlers: an optional preamble that FormatMessage puts
 * before each message, and a logging policy. Default has no preamble.
 */
namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public enum ApiErrorLogPolicy
{
    Default,

    NoLog,
}

public class ApiErrorHandlingConfig
{
    public string ErrorPreamble { get; }
    public ApiErrorLogPolicy LogPolicy { get; }

    public ApiErrorHandlingConfig(string errorPreamble, ApiErrorLogPolicy logPolicy)
    {
        ErrorPreamble = errorPreamble;
        LogPolicy = logPolicy;
    }

    public static ApiErrorHandlingConfig Default = new ApiErrorHandlingConfig(null, ApiErrorLogPolicy.Default);
}
