/*
 * A Serilog sink that renders each event with a fixed text template and passes the text to a
 * scheduler ILogger. It converts Serilog's level to the scheduler's level, so events from the
 * server logger reach the same destination as the rest of the server's logging.
 */
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

using Morph.Scheduler;
namespace Morph.Server.BusinessLogic.Logging
{
    /// <summary>
    /// This sink forwards the logging from Server.BL to the debug logger.
    /// </summary>
    public class ServerDebugLogSink : ILogEventSink
    {
        /// <summary>
        /// The template includes the ctx property and the UnwoundException property. It is read
        /// only when a sink is constructed, so changing it later affects only sinks created
        /// afterwards.
        /// </summary>
        public static string ServerSinkOutputTemplate = "<{ctx}> {Message:lj}{UnwoundException}";
        readonly ILogger _sink;
        readonly MessageTemplateTextFormatter _formatter;

        public ServerDebugLogSink(ILogger sink, IFormatProvider formatProvider = null)
        {
            this._sink = sink;
            this._formatter = new MessageTemplateTextFormatter(ServerSinkOutputTemplate, formatProvider);
        }

        public void Emit(LogEvent logEvent)
        {
            using (var sw = new StringWriter())
            {
                this._formatter.Format(logEvent, sw);
                // Information becomes the regular Info domain, and Fatal is logged as Error. Any
                // level not listed falls back to Verbose.
                _sink.Log(logEvent.Level switch
                {
                    LogEventLevel.Verbose => LogLevel.Verbose,
                    LogEventLevel.Debug => LogLevel.Debug,
                    LogEventLevel.Information => LogLevel.NewRegular(LogDomainType.Info),
                    LogEventLevel.Warning => LogLevel.Warning,
                    LogEventLevel.Error => LogLevel.Error,
                    LogEventLevel.Fatal => LogLevel.Error,
                    _ => LogLevel.Verbose
                }, sw.ToString());
            }
        }
    }
}
