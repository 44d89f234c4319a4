using System;
using App.Connectors;
using Microsoft.FSharp.Control;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The server's logger over its two logs: debug entries go to the debug log only, the other entries to the
    /// server log and then the debug log (<see cref="LoggerEventBindings.RouteLogEntry"/>). Its Logged event is
    /// the one of the default logger.
    /// </summary>
    public sealed class ServerLoggerMultiplexed : IServerLogger
    {
        internal readonly ILogManager logManager;

        internal readonly ILogger infoLogger;

        internal readonly ILogger debugLogger;

        internal readonly ILogger defaultLogger;

        public ServerLoggerMultiplexed(ILogManager logManager, ILogger infoLogger, ILogger debugLogger, ILogger defaultLogger)
        {
            this.logManager = logManager ?? throw new ArgumentNullException(nameof(logManager));
            this.infoLogger = infoLogger ?? throw new ArgumentNullException(nameof(infoLogger));
            this.debugLogger = debugLogger ?? throw new ArgumentNullException(nameof(debugLogger));
            this.defaultLogger = defaultLogger ?? throw new ArgumentNullException(nameof(defaultLogger));
        }

        public ILogger DefaultLogger => defaultLogger;

        public ILogManager LogManager => logManager;

        public event FSharpHandler<LoggedEventArgs> Logged
        {
            add => new LoggerEventBindings.AddLoggedHandler(defaultLogger).Invoke(value);
            remove => new LoggerEventBindings.RemoveLoggedHandler(defaultLogger).Invoke(value);
        }

        public void Log(LogLevel logLevel, string text) => LogObject(Morph.Scheduler.LogObject.NewText(logLevel, text), null);

        public void LogInfo(string text) => Log(LogLevel.NewRegular(LogDomainType.Info), text);

        public void LogWarn(string text) => Log(LogLevel.Warning, text);

        public void LogError(string text) => Log(LogLevel.Error, text);

        public void LogDebug(string text) => Log(LogLevel.Debug, text);

        public void LogException(Exception ex, string text) => LogObject(Morph.Scheduler.LogObject.NewException(LogLevel.Error, ex, text), null);

        public void LogCritical(Exception ex, string text) => LogObject(Morph.Scheduler.LogObject.NewException(LogLevel.Critical, ex, text), null);

        public void LogObject(LogObject obj, string group) => LogObjectWithDateTime(DateTime.Now, obj, group);

        public void LogObjectWithDateTime(DateTime dt, LogObject @object, string group) =>
            LoggerEventBindings.RouteLogEntry(this, dt, @object.Level, @object, group);
    }
}
