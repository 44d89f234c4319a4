/*
 * Checks a job create or update request and records one message per field key. IsValid and
 * GetErrors report on the most recent ValidateCreate or ValidateEdit call, because each call
 * clears earlier errors first. ValidateEdit also looks up the stored job and rejects a project
 * file change when that is not allowed. Both methods return the same instance, so a caller can
 * write ValidateCreate(request).IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Jobs;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;

namespace Morph.Server.WebConsole.Validators.VLatest
{
    public class JobEditValidator : BaseFileSystemValidator
    {
        /// <summary>
        /// Keys are field paths such as "jobParameters.$2.name". A later check on the same key
        /// overwrites the earlier message, so each field reports only its last error.
        /// </summary>
        private Dictionary<string, string> dict = new Dictionary<string, string>();

        public JobEditValidator(IAgentFileSystem agentFileSystem) : base(agentFileSystem)
        {
        }

        public virtual bool IsValid
        {
            get { return dict.Count == 0; }
        }

        //returns an empty list when there are no errors
        public IList<FieldError> GetErrors()
        {
            var list = new List<FieldError>();
            // Every error is reported as Persistent, and with no errors the list is empty.
            list.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Persistent)));
            return list.AsReadOnly();
        }

        // might throw some exceptions
        public virtual JobEditValidator ValidateEdit(IServerSpace space, Guid jobId, bool canChangeProjectFile, JobUpdateRequestDto request)
        {
            Validate(request);

            // The request is checked before the job lookup. If the job is missing, an
            // ArgumentException is thrown even though field errors were already recorded.
            return OptionExt.Match<ServerJob, JobEditValidator>(
                space.SpaceTasks.GetJobById(jobId),
                oldJob =>
                {
                    // String inequality is ordinal and case-sensitive, so a path that differs only
                    // in letter case counts as a change.
                    if (!canChangeProjectFile
                        && oldJob.ProjectPath != request.ProjectFile)
                    {
                        dict["projectFile"] = "Changing project file is prohibited";
                    }
                    return this;
                },
                () => throw new ArgumentException("Job not found"));
        }

        public virtual JobEditValidator ValidateCreate(JobUpdateRequestDto request)
        {
            Validate(request);
            return this;
        }

        private void Validate(JobUpdateRequestDto request)
        {
            dict.Clear();

            RequireFile("projectFile", request.ProjectFile, dict, null);

            //check job params, should be unique
            if (request.JobParameters != null)
            {
                // The duplicate check runs for blank names too. If two parameters are both named
                // "a", index 1 gets "Already used", and that message overwrites any required or
                // brace error recorded for the same index.
                var names = new HashSet<string>();
                for (int i = 0; i < request.JobParameters.Count; i++)
                {
                    var jp = request.JobParameters[i];
                    if (string.IsNullOrWhiteSpace(jp.Name))
                        dict["jobParameters.$" + i.ToString() + ".name"] = requiredFieldError;
                    else if (jp.Name.Contains("{") || jp.Name.Contains("}"))
                        dict["jobParameters.$" + i.ToString() + ".name"] = "Special characters { and } are disallowed";

                    if (names.Contains(jp.Name))
                        dict["jobParameters.$" + i.ToString() + ".name"] = "Already used";
                    else
                        names.Add(jp.Name);
                }
            }

            //validate schedule
            if (request.Schedule?.ScheduleType == "DailySchedule")
            {
                // Reached only when Schedule is non-null. Schedule type names match
                // case-sensitively, and any unknown type gets no schedule checks.
                if (request.Schedule.DaysOfWeek == null || request.Schedule.DaysOfWeek.Count == 0)
                    dict["scheduleType"] = "You must specify at least one day of the week";

                if (!(request.Schedule.Hour.HasValue && request.Schedule.Minute.HasValue))
                    dict["dailyOccurrenceTime"] = timeRequired;
            }

            if (request.Schedule?.ScheduleType == "OnceSchedule")
            {
                if (!request.Schedule.Date.HasValue)
                    dict["onceOccurrenceDate"] = "You must specify date and time";
            }

            if (request.Schedule?.ScheduleType == "ContinuousSchedule")
            {
                if (!(request.Schedule.HourStart.HasValue && request.Schedule.MinuteStart.HasValue))
                    dict["continuousTimeStart"] = timeRequired;

                if (!(request.Schedule.HourEnd.HasValue && request.Schedule.MinuteEnd.HasValue))
                    dict["continuousTimeEnd"] = timeRequired;

                if (!request.Schedule.Interval.HasValue)
                    dict["interval"] = requiredFieldError;
            }

            if (request.Schedule?.ScheduleType == "MonthlySchedule")
            {
                if (request.Schedule.ScheduleBy == "DaysOfWeek")
                {
                    if (request.Schedule.DaysOfWeek == null || request.Schedule.DaysOfWeek.Count == 0)
                        dict["daysOfWeek"] = "You should specify at least the one day of the week";

                    // Allowed week values are -1 and 1 to 4. For example, {1,-1} passes while {0}
                    // or {5} fails, with the same message used for an empty list.
                    if (request.Schedule.Weeks == null || request.Schedule.Weeks.Length == 0)
                        dict["weeks"] = "You should specify at least the one week";
                    else if (request.Schedule.Weeks.Any(x => x < -1 || x > 4 || x == 0))
                        dict["weeks"] = "You should specify at least the one week";
                }
                else if (request.Schedule.ScheduleBy == "DaysOfMonth")
                {
                    // Allowed day values are -10 to -1 and 1 to 31, so 0, -11 and 32 are rejected.
                    // Empty and out-of-range lists share one message.
                    if (request.Schedule.DaysOfMonth == null || request.Schedule.DaysOfMonth.Length == 0)
                        dict["daysOfMonth"] = "You should specify at least the one day of the month";
                    else if (request.Schedule.DaysOfMonth.Any(x => x == 0 || x < -10 || x > 31))
                        dict["daysOfMonth"] = "You should specify at least the one day of the month";
                }
                else
                {
                    // ScheduleBy must be exactly "DaysOfWeek" or "DaysOfMonth", and otherwise the
                    // error goes under the shared "scheduleType" key.
                    dict["scheduleType"] = "You must specify a valid ScheduleBy";
                }

                // A monthly schedule needs a time whichever ScheduleBy branch ran, and its error
                // uses the same key as the daily schedule's time.
                if (!(request.Schedule.Hour.HasValue && request.Schedule.Minute.HasValue))
                    dict["dailyOccurrenceTime"] = timeRequired;
            }

            // Only the "FlushInfoFile" log type requires a full file path.
            if (request.DiagnosticLogConfiguration.Type == "FlushInfoFile")
            {
                RequireField(
                    "diagnosticLogConfiguration.fullFilePath",
                    request.DiagnosticLogConfiguration.FullFilePath,
                    dict);
            }

            // All run time limit errors share the key "runTimeLimit.value". A limit type outside
            // the three listed throws NotSupportedException, and that exception leaves the caller
            // instead of becoming a field error.
            switch (request.RunTimeLimit.LimitType)
            {
                case TaskRunTimeLimitTypeDto.None:
                    break;
                case TaskRunTimeLimitTypeDto.Manual:
                case TaskRunTimeLimitTypeDto.AvgDuration:
                    // The "!= true" test treats a missing limit, a missing span or an empty value
                    // all as absent.
                    if (request.RunTimeLimit?.TaskTimeSpan?.Value.HasValue != true)
                    {
                        dict["runTimeLimit.value"] = requiredFieldError;
                    }
                    else
                    {
                        TaskTimeSpan timeSpan = JobDtoBuilder.BuildTaskTimeSpan(request.RunTimeLimit.TaskTimeSpan);

                        // A span that cannot be turned into a TimeSpan is reported with the 24-day
                        // message.
                        if (!timeSpan.IsConvertableIntoTimespan())
                        {
                            dict["runTimeLimit.value"] = "The task timeout can't exceed 24 days.";
                        }
                        else
                        {
                            TimeSpan minimumAllowedTimeout = Morph.Engine.RunSessionConfig.MinimumTimeout;

                            // The message shows the engine minimum in seconds, so a 30-second
                            // minimum would read "greater than or equal to 30 seconds".
                            if (timeSpan.ToTimespan() < minimumAllowedTimeout)
                                dict["runTimeLimit.value"] = string.Format("Value must be greater than or equal to {0} seconds.", minimumAllowedTimeout.TotalSeconds);
                        }
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
