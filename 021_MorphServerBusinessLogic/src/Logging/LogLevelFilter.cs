namespace Morph.Server.BusinessLogic.Logging;

/// <summary>
/// Which log levels a log search returns: errors (with critical ones) and warnings, or errors only.
/// </summary>
public enum LogLevelFilter
{
    ErrorsOrWarning,
    ErrorsOnly
}
