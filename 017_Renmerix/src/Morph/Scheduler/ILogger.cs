/*
 * Defines a logger contract: a general Log call that takes a LogLevel, shortcuts for the info,
 * warn and error levels, calls for exceptions and LogObject values, and an F# event raised when
 * something is logged.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    [CompilationMapping(SourceConstructFlags.ObjectType), Interface]
    public interface ILogger
    {
        ILogManager LogManager { get; }

        /// <summary>
        /// The attribute records that F# declared this method in curried form, with one argument in
        /// each group.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1 } )]
        void Log(LogLevel logLevel, string text);
        void LogInfo(string text);
        void LogWarn(string text);
        void LogError(string text);
        [CompilationArgumentCounts(new[] { 1, 1 })]
        void LogException(Exception ex, string text);
        [CompilationArgumentCounts(new[] { 1, 1 })]
        void LogObject(LogObject obj, string group);
        [CompilationArgumentCounts(new[] { 1, 1, 1 })]
        void LogObjectWithDateTime(DateTime dt, LogObject @object, string group);

        event FSharpHandler<LoggedEventArgs> Logged;   
    }   
}
