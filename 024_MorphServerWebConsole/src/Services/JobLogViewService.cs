/*
 * Builds the log view for one job. It always sets the job id. It adds the job's errors, log lines,
 * last event id and timestamp according to a comma-separated field list. Log content is read from
 * the job's task logger through that logger's own log manager cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.Logs;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;

namespace Morph.Server.WebConsole.Services
{
    public class JobLogViewService : IJobLogViewService
    {
        private readonly IJobLoggerService jobLoggerService;
        private readonly ILogManager _logManager;

        public JobLogViewService(IJobLoggerService jobLoggerService,
                                 ILogManager logManager)
        {
            this.jobLoggerService = jobLoggerService;
            _logManager = logManager;
        }

        public JobLogDto GetForJob(IServerSpace serverSpace, ServerJob job, string fields = null)
        {
            if (serverSpace == null) throw new ArgumentNullException("serverSpace");
            if (job == null) throw new ArgumentNullException("job");

            // These four names are the defaults, and any non-null fields string replaces them
            // entirely. For example, " Errors ,timestamp" becomes {"errors","timestamp"}, so no
            // last event id is returned.
            var fieldSet = new HashSet<string>(new[] { "errors", "timestamp", "logfilecontent", "lasteventid" });

            if (fields != null)
                fieldSet = new HashSet<string>(fields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLowerInvariant()));

            var result = new JobLogDto
            {
                JobId = job.ID.ToString("D")
            };

            if (fieldSet.Contains("errors") && job.Errors != null)
                result.Errors = job.Errors.Select(JobDtoBuilder.JobExecutionErrorToDto).ToList();

            // The log is read only when "timestamp" or "logfilecontent" is requested. Either one
            // also fills LogFileContent, and "lasteventid" on its own returns no event id.
            if (fieldSet.Contains("timestamp") || fieldSet.Contains("logfilecontent"))
            {
                ILogger logger = jobLoggerService.GetTaskLogger(serverSpace, job);
                // Passes no date and no count to the cache query, and an empty result leaves
                // LogFileContent, LastEventId and TimeStamp unset.
                LoggedEventArgs[] logContentList = logger.LogManager.GetCachedLogContent(logger, FSharpOption<DateTime>.None, FSharpOption<int>.None);

                if (logContentList.Length > 0)
                {
                    result.LogFileContent = logContentList.Select(x => x.LogLine).ToArray();
                    // The id and timestamp come from the final cached entry.
                    LoggedEventArgs lastEventArgs = logContentList.Last();
                    if (fieldSet.Contains("lasteventid") && logContentList.Length > 0)
                        result.LastEventId = lastEventArgs.LogRecord.EventId;
                    result.TimeStamp = lastEventArgs.LogRecord.TimeStamp;
                }
            }
            return result;
        }
    }
}
