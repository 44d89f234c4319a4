/*
 * Writes messages and exception reports to the Windows Application event log under a fixed source
 * name, swallowing any failure while doing so; WriteFatalAndShutdown also prints the message to
 * the console and ends the process.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.Versioning;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    [ SupportedOSPlatform("windows") ]
    public class WindowsEventLogger: IWindowsEventLogger
    {
        /// <summary>
        /// An error code of zero becomes -1 so the process never exits with the success code from
        /// here; logging happens first because Environment.Exit does not return.
        /// </summary>
        public void WriteFatalAndShutdown(string message, int errorCode)
        {
            Write(LogLevel.Error, message);
            Console.WriteLine(message);
            if (errorCode == 0)
            {
                errorCode = -1;
            }
            Environment.Exit(errorCode);
        }
        public void Write(LogLevel logLevel, string message)
        {
            try
            {
                // IsError is tested first, then IsRegular, then IsWarning; a level matching none
                // of them is still logged as a Warning.
                EventLogEntryType entryType;
                if (logLevel.IsError)
                {
                    entryType = EventLogEntryType.Error;
                }
                else if (logLevel.IsRegular)
                {
                    entryType = EventLogEntryType.Information;
                }
                else if (logLevel.IsWarning)
                {
                    entryType = EventLogEntryType.Warning;
                }
                else
                {
                    entryType = EventLogEntryType.Warning;
                }

                // A new EventLog is opened and disposed on every call, and any exception raised
                // while writing is swallowed so logging never throws to the caller.
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "TordaNix Server";
                    eventLog.WriteEntry(message, entryType);
                }
            }
            catch (Exception exception)
            {
                //no op
            }
        }

        /// <summary>
        /// Lines from info come first, then a ==== separator, then message, type, source and stack
        /// trace for the exception and each InnerException beneath it, separated by inner exception
        /// markers; an AggregateException is flattened first so nested aggregates are unwrapped.
        /// </summary>
        public void WriteException(Exception ex, string[] info = null)
        {
            try
            {
                StringBuilder messageBuilder = new StringBuilder();
                if (info != null)
                {
                    foreach (string line in info)
                    {
                        messageBuilder.AppendLine(line);
                    }
                }

                messageBuilder.AppendLine("====");
                Exception innerEx = ex;
                if (ex is AggregateException aggregateEx)
                {
                    innerEx = aggregateEx.Flatten();
                }

                while (innerEx != null)
                {
                    messageBuilder.AppendLine($"{innerEx.Message}");
                    messageBuilder.AppendLine($"exception type: {innerEx.GetType().Name}");
                    messageBuilder.AppendLine($"exception source: {innerEx.Source}");
                    messageBuilder.AppendLine($"exception stack trace: {innerEx.StackTrace}");
                    innerEx = innerEx.InnerException;
                    if (innerEx != null)
                    {
                        messageBuilder.AppendLine("inner exception:");
                    }
                }

                string message = messageBuilder.ToString();
                Write(LogLevel.Error, message);
            }
            catch (Exception exception)
            {
                //no op
            }
        }
    }
}
