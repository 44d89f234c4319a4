/*
 * Hands out one logger per job ID, creating it on first request and caching it, and forwards every
 * line it logs to the notifications service as a job log change. Creation and Flush share a lock
 * on loggersPool, so a flush cannot run between a logger's subscription and its caching. Flush
 * unsubscribes each cached handler before emptying both dictionaries, so later requests build
 * fresh loggers.
 */
using Microsoft.FSharp.Control;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Concurrent;

namespace Morph.Server.BusinessLogic.Services
{
    public class JobLoggerService : IJobLoggerService
    {
        private readonly INotificationsService notificationsService;
        private readonly ILogManager _logManager;

        private ConcurrentDictionary<Guid, ILogger> loggersPool = new ConcurrentDictionary<Guid, ILogger>();
        /// <summary>
        /// Holds each logger's Logged handler so that Flush can unsubscribe the exact delegate that
        /// was added.
        /// </summary>
        private ConcurrentDictionary<Guid, FSharpHandler<LoggedEventArgs>> logActions = new ConcurrentDictionary<Guid, FSharpHandler<LoggedEventArgs>>();

        public JobLoggerService(INotificationsService notificationsService, ILogManager logManager)
        {
            this.notificationsService = notificationsService;
            _logManager = logManager;
        }

        public void Flush()
        {
            lock (loggersPool)
            {
                foreach (var le in loggersPool)
                {
                    if (logActions.TryGetValue(le.Key, out var act))
                    {
                        le.Value.Logged -= act;
                    }
                }
                // Both pools are cleared so a recreated job stores its own handler.
                logActions.Clear();
                loggersPool.Clear();
            }
        }

        public void DeleteTaskLogs(IServerSpace space, ServerJob job)
        {
            // May create and cache the logger only to drop its files; the logger then stays
            // cached.
            var logger = this.GetTaskLogger(space, job);
            logger.LogManager.DropLogFiles(logger);
        }

        public ILogger GetTaskLogger(IServerSpace serverSpace, ServerJob serverJob)
        {
            // Lock-free fast path; the second lookup inside the lock stops two threads from both
            // creating a logger for one job.
            if (loggersPool.TryGetValue(serverJob.ID, out var result))
                return result;

            lock (loggersPool)
            {
                if (loggersPool.TryGetValue(serverJob.ID, out var resultSecond))
                    return resultSecond;

                // The cache is keyed by job ID only, and serverSpace is used just here and in the
                // handler, so later calls for the same ID get this logger whatever space they
                // pass.
                var newLogger = _logManager.CreateLogger("space$" + serverSpace.NameNormalized,
                    $"{serverJob.ID}.log");

                FSharpHandler<LoggedEventArgs> logAct = (_, args) =>
                {
                    var s = serverSpace;
                    var j = serverJob;
                    notificationsService.JobLogChanged(s, j, new[] { args.LogLine });
                };
                newLogger.Logged += logAct;

                logActions.TryAdd(serverJob.ID, logAct);
                loggersPool.TryAdd(serverJob.ID, newLogger);

                return newLogger;
            }
        }
    }
}
