/*
 * Sets up the server's two file loggers, one for the server log and one for debug output, and
 * hooks them into notifications and settings changes. CreateServerLogger registers a log group for
 * each folder from the settings and creates one logger in each group. On Windows it checks that
 * both log files can be written and, if not, reports the failure through the Windows event logger.
 * It then attaches a ServerLogSink to the debug logger and wraps both loggers in a
 * ServerLoggerMultiplexed. SubscribeLogger takes that combined logger, forwards every logged line
 * to the notifications service and re-points both groups when the logs folder setting changes.
 */
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Logging;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using System;
using System.IO;

namespace Morph.Server.BusinessLogic
{
    public static class LoggerBuilder
    {
        /// <summary>
        /// Customization of logging for the Server.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static IServerLogger CreateServerLogger(ILogManager logManager, IServerSettings settings, WindowsEventLogger windowsEventLogger)
        {
            if (logManager is null)
                throw new ArgumentNullException(nameof(logManager));

            if (settings is null)
                throw new ArgumentNullException(nameof(settings));

            // The groups are registered before the loggers are created, because each logger is
            // created by group name plus file name and the group supplies the folder.
            logManager.CreateOrChangeGroup("serverLOG", settings.ServerLogsFolder);
            logManager.CreateOrChangeGroup("debugLOG", settings.ServerDebugLogsFolder);

            var serverLog = logManager.CreateLogger("serverLOG", "TordaNixServer.log");
            var serverDebugLog = logManager.CreateLogger("debugLOG", "TordaNixServerDebug.log");

            if (OperatingSystem.IsWindows())
            {
                // The cast requires CreateLogger to have returned a FileLogger; any other logger
                // type throws InvalidCastException here.
                if (!((FileLogger)serverLog).LoggerSink.CanWrite)
                {
                    // The reported path joins the settings folder with the same file name given to
                    // CreateLogger, so it names the file the logger was meant to open.
                    var message = $"ERROR: Unable to access to the server log file '{Path.Combine(settings.ServerLogsFolder, "TordaNixServer.log")}'";
                    windowsEventLogger.WriteFatalAndShutdown(message, -1);
                }

                if (!((FileLogger)serverDebugLog).LoggerSink.CanWrite)
                {
                    var message = $"ERROR: Unable to access to the server debug file '{Path.Combine(settings.ServerDebugLogsFolder, "TordaNixServerDebug.log")}'";
                    windowsEventLogger.WriteFatalAndShutdown(message, -1);
                }
            }
            else
            {
                Environment.Exit(-1);
            }

            // The sink is built over the debug logger with the configured logging settings, and
            // its result is not kept here.
            ServerLogSink.Create(serverDebugLog, settings.LoggingSettings);

            var serverLogger = serverLog;
            return new ServerLoggerMultiplexed(logManager, serverLog, serverDebugLog, serverLogger);
        }

        /// <summary>
        /// Customization of Server's loger
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static void SubscribeLogger(IServerLogger serverLogger, ILogManager logManager, INotificationsService notificationsService, ISettingsManager settingsManager, ISpacesManager spacesManager)
        {
            if (serverLogger is null)
                throw new ArgumentNullException(nameof(serverLogger));

            if (logManager is null)
                throw new ArgumentNullException(nameof(logManager));

            if (notificationsService is null)
                throw new ArgumentNullException(nameof(notificationsService));

            if (settingsManager is null)
                throw new ArgumentNullException(nameof(settingsManager));

            // Each logged line is sent on its own as a one-element collection, so listeners
            // receive lines one at a time as they are written.
            serverLogger.Logged += (sender, e) =>
            {
                string logLine = e.LogLine;
                notificationsService.ServerLogChanged([logLine]);
            };
            settingsManager.OnSettingChanged += (sender, e) =>
            {
                // Only LogsFolder is compared; when it differs, both groups are re-pointed to the
                // two folders read from the new settings.
                if (e.Old.LogsFolder != e.New.LogsFolder)
                {
                    serverLogger.LogDebug("LogsFolder changed. Applying steps: replacing global logger and tasks loggers");
                    logManager.CreateOrChangeGroup("serverLOG", e.New.ServerLogsFolder);
                    logManager.CreateOrChangeGroup("debugLOG", e.New.ServerDebugLogsFolder);
                    serverLogger.LogDebug("LogsFolder changed. Server log file changed");
                }
            };

        }

    }
}
