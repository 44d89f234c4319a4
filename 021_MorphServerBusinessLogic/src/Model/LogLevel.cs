/*
 * Severity levels that LoggerAdapter maps one to one onto LogRecordType.
 */
namespace Morph.Server.BusinessLogic.Model
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
        Debug
    }
}
