/*
 * Adds a fluent WriteTo extension that wraps the given reporting service and optional format
 * provider in a WCFLoggerSink and registers it as a sink.
 */
using System;
using Morph.Agent.Interfaces;
using Serilog;
using Serilog.Configuration;

namespace Morph.Agent.Logging;

static class SinkExtensions
{
    public static LoggerConfiguration WCFLoggerSink(
        this LoggerSinkConfiguration loggerConfiguration,
        IAgentLogEventReportingService logEventReportingService,
        IFormatProvider formatProvider = null)
    {
        return loggerConfiguration.Sink(new WCFLoggerSink(logEventReportingService, formatProvider));
    }
}
