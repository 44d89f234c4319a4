/*
 * Reports a Serilog log event asynchronously, optionally formatting with the given provider.
 */
using Serilog.Events;
using System;
using System.Threading.Tasks;

namespace Morph.Agent.Interfaces
{
    interface IAgentLogEventReportingService
    {
        Task Report(LogEvent logEvent, IFormatProvider formatProvider = null);
    }
}
