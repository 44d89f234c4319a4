using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The logger built from a task's diagnostic log setting, and the members the run-session code
    /// writes through; like the others, each does nothing when no writer is set.
    /// </summary>
    public partial class DiagnosticLogger
    {
        /// <summary>
        /// Disabled (or no setting) leaves logging off; FlushInfoFile writes to that file.
        /// </summary>
        public DiagnosticLogger(DiagnosticLog configuration)
        {
            if (configuration is DiagnosticLog.FlushInfoFile flushInfoFile)
            {
                logWriter = FSharpOption<DiagnosticLogWriter>.Some(new DiagnosticLogWriter(flushInfoFile.fullFilePath, flushInfoFile is DiagnosticLog.FlushInfoFileInReplaceMode));
            }
        }

        public bool IsConfigured()
        {
            return logWriter != null;
        }

        /// <summary>
        /// Runs the action on this logger only when a writer is set.
        /// </summary>
        public void MatchSome(Action<DiagnosticLogger> action)
        {
            if (logWriter == null)
            {
                return;
            }
            action(this);
        }

        public void WriteStatus(DateTime timeStamp, string status)
        {
            if (logWriter == null)
            {
                return;
            }
            logWriter.Value.LogMessage(timeStamp, status, DiagnosticLogLevel.Info);
        }

        public void WriteErrors(Error[] errors)
        {
            if (logWriter == null || errors == null)
            {
                return;
            }
            foreach (Error error in errors)
            {
                logWriter.Value.LogMessage(DateTime.Now, error?.ToString(), DiagnosticLogLevel.Error);
            }
        }

        public void WriteException(string message, Exception exception)
        {
            if (logWriter == null)
            {
                return;
            }
            logWriter.Value.LogMessage(DateTime.Now, message, DiagnosticLogLevel.Error);
            logWriter.Value.LogMessage(DateTime.Now, exception?.ToString(), DiagnosticLogLevel.Error);
        }
    }
}
