/*
 * Forwards Serilog log events to an agent reporting service through a sink built on QueuedSinkBase
 * with a queue limit of 10000. The extension method lets logger configuration register the sink,
 * and each event reaches ProcessHandler, which keeps retrying until the service accepts it.
 */
using System;
using System.Threading.Tasks;
using Morph.Agent.Interfaces;
using Morph.Server.BusinessLogic.Logging;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Morph.Agent.LoggerSinks
{
    internal static class SinkExtensions
    {
        public static LoggerConfiguration WCFLoggerSink(this LoggerSinkConfiguration loggerConfiguration,
            IAgentLogEventReportingService logEventReportingService,
                                  IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new WCFLoggerSink(logEventReportingService, formatProvider));
        }
        
    }
    
    internal sealed class WCFLoggerSink : QueuedSinkBase
    {
        private readonly IAgentLogEventReportingService _logEventReportingService;
        private readonly IFormatProvider _formatProvider;

        public WCFLoggerSink(IAgentLogEventReportingService logEventReportingService, IFormatProvider formatProvider) : base(queueLimit: 10000)
        {
            // A null service is rejected here, so ProcessHandler can call Report without a null
            // check.
            _logEventReportingService = logEventReportingService ?? throw new ArgumentNullException(nameof(logEventReportingService));
            // May be null; it is passed unchanged to every Report call.
            _formatProvider = formatProvider;
        }

        protected override async Task ProcessHandler(LogEvent @event)
        {
            // Any exception from Report leads to a 100 ms wait and a retry of the same event, so
            // while the service keeps failing this call never returns.
            while (true)
            {
                try
                {
                    await _logEventReportingService.Report(@event, _formatProvider);
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(100);
                }
            }
        }
    }
}
