/*
 * Defines how a LogRecord is rendered as a single string.
 */
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ILogRecordFormatter
    {
        string FormatLogRecord(LogRecord record);
    }
}
