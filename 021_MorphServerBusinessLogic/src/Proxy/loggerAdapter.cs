/*
 * Wraps a Scheduler ServerLogger behind ILogger, translates LogLevel to LogRecordType and writes
 * through to the wrapped logger. The adapter subscribes to the wrapped logger's Logged event and
 * raises it again as its own event. As a result, handlers attached to the adapter keep receiving
 * records after BuildNew replaces the wrapped logger. Clearing the log also empties
 * ServerLogCache.
 */
using System;
using System.Collections.Generic;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Cache;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Proxy
{
    public class LoggerAdapter : ILogger, IServerLogger
    {
        private ServerLogger _logger;

        public LoggerAdapter(string serverLog, string debugLog)
        {
            _logger = new ServerLogger(serverLog, debugLog);
            _logger.Logged += _logger_Logged;
        }

        public void BuildNew(string serverLog, string debugLog)
        {
            if (_logger != null)
            {
                // Detaching first stops the old logger from still forwarding records through this
                // adapter.
                _logger.Logged -= _logger_Logged;
            }
            _logger = new ServerLogger(serverLog, debugLog);
            _logger.Logged += _logger_Logged;
        }

        private void _logger_Logged(object sender, LogRecord args)
        {
            OnLogged(args);
        }

        public void ClearLog()
        {
            _logger.ClearLog();
            ServerLogCache.Instance.ClearAll();
        }

        public string[] GetLogContent()
        {
            return _logger.GetServerLogContent();
        }

        public int CurrentEventId => _logger.CurrentEventId;

        public ServerLogger InternalLogger => _logger;
        public event EventHandler<LogRecord> Logged;

        protected virtual void OnLogged(LogRecord e)
        {
            // Logged is read once, so a handler removed concurrently cannot leave it null at the
            // call.
            Logged?.Invoke(this, e);
        }

        public void LogFormatted(LogLevel logLevel, string message, params object[] args)
        {
            // string.Format runs before logging, so a format error such as {1} with only one
            // argument throws and nothing is logged.
            var fmessage = string.Format(message, args);
            Log(logLevel, fmessage);
        }

        public void LogFormattedWithDebugMirroring(LogLevel logLevel, string message, params object[] args)
        {
            var fMessage = string.Format(message, args);
            LogWithDebugMirroring(logLevel, fMessage);
        }

        public void Log(LogLevel logLevel, string message)
        {
            var recordType = MapRecordType(logLevel);
            _logger.Log(recordType, message);
        }

        private static LogRecordType MapRecordType(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Error:
                    return LogRecordType.Error;
                case LogLevel.Info:
                    return LogRecordType.Info;
                case LogLevel.Warning:
                    return LogRecordType.Warning;
                case LogLevel.Debug:
                    return LogRecordType.Debug;
                default:
                    // Reached only by a value outside the four named levels, such as a cast
                    // integer.
                    throw new System.NotImplementedException();
            }
        }

        public void WriteException(Exception ex)
        {
            var stackInfo = new LinkedList<Exception>();
            // AddFirst reverses the chain: for A wrapping B wrapping C, the list becomes C, B, A,
            // so the innermost cause is logged first. A null ex logs nothing.
            for (var e = ex; e != null; e = e.InnerException)
            {
                stackInfo.AddFirst(e);
            }

            foreach (var e in stackInfo)
            {
                // Only the message goes out at Error with mirroring. Type, source and stack trace
                // go to Debug, and the help link is logged only when it is not blank.
                LogWithDebugMirroring(LogLevel.Error, e.Message);
                Log(LogLevel.Debug, $"exception type: {e.GetType().Name}");
                Log(LogLevel.Debug, $"exception source: {e.Source}");
                Log(LogLevel.Debug, $"exception stack trace: {e.StackTrace}");
                if (!string.IsNullOrWhiteSpace(e.HelpLink))
                    Log(LogLevel.Debug, $"exception helper link: {e.HelpLink}");
            }
        }

        public void WriteException(string message, Exception ex)
        {
            // The caller's message is logged at Error, without mirroring, before the exception
            // chain.
            Log(LogLevel.Error, message);
            WriteException(ex);
        }

        public void LogWithDebugMirroring(LogLevel logLevel, string message)
        {
            var mappedLevel = MapRecordType(logLevel);
            _logger.LogWithDebugMirroring(mappedLevel, message);
        }

        /// <summary>
        /// Takes a LogRecordType directly with no mapping, as LogEventListener does.
        /// </summary>
        public void Log(LogRecordType recordType, string message)
        {
            _logger.Log(recordType, message);
        }
    }
}
