/*
 * Serilog sink that queues log events, with a capacity of 10000 passed to the base class, and
 * forwards each one through the agent's log event reporting service together with the given format
 * provider.
 */
using Morph.Agent.Interfaces;
using Morph.Server.BusinessLogic.Logging;
using Serilog.Events;


namespace Morph.Agent.Logging
{
    /// <inheritdoc />
    /// <summary>
    /// Serilog sink, передает собыйтия лога на сервер через WCF соединение
    /// </summary>
    internal sealed class WCFLoggerSink : QueuedSinkBase
    {
        private readonly IAgentLogEventReportingService _logEventReportingService;
        private readonly IFormatProvider _formatProvider;

        public WCFLoggerSink(
            IAgentLogEventReportingService logEventReportingService,
            IFormatProvider formatProvider) : base(10000 /*default размер очереди*/)
        {
            _logEventReportingService = logEventReportingService ?? throw new ArgumentNullException(nameof(logEventReportingService));
            // The format provider is not checked and may be null.
            _formatProvider = formatProvider;
        }

        protected override async Task ProcessHandler(LogEvent logEvent)
        {
            // Exceptions from Report are not caught here.
            await _logEventReportingService.Report(logEvent, _formatProvider);
        }
    }
}
