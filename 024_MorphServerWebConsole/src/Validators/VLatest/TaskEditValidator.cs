/*
 * Validates task create and edit requests, storing errors in an instance dictionary that each
 * validation clears at its start. Callers read IsValid or GetErrors afterwards, so one instance's
 * result must be read before it validates again. While checking the project file it records the
 * file's last write time. Editing also looks up the stored task and can forbid changing its
 * project file.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.RetryOnFailure;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Engine;


namespace Morph.Server.WebConsole.Validators.VLatest
{
    public class TaskEditValidator: BaseFileSystemValidator
    {
        private readonly ISpaceTasksService _spaceTasksService;
        /// <summary>
        /// Maps field paths to messages and is shared by all validation methods. Running two
        /// validations at once on one instance would mix their errors.
        /// </summary>
        private Dictionary<string, string> dict = new Dictionary<string, string>();
        
        /// <summary>
        /// Set from the file-check callback in ValidateAsync. Clearing the errors does not reset
        /// it.
        /// </summary>
        public FSharpOption<DateTime> ProjectLastModifiedTimestamp { get; private set; }
        
        /// <summary>
        /// True when no field error has been recorded.
        /// </summary>
        public virtual bool IsValid => this.dict.Count == 0;

        public TaskEditValidator(
            IAgentFileSystem agentFileSystem
            , ISpaceTasksService spaceTasksService) : base(agentFileSystem)
        {
            _spaceTasksService = spaceTasksService;
        }

        /// <summary>
        /// Builds a new read-only list on each call from the current errors.
        /// </summary>
        public IList<FieldError> GetErrors()
        {
            var errors = new List<FieldError>();
            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Editing)));
            return errors.AsReadOnly();
        }

        public virtual async Task<TaskEditValidator> ValidateEditAsync(
            IServerSpace space
            , Guid jobId
            , bool canChangeProjectFile
            , TaskUpdateRequestDto request)
        {
            // The generic checks run before the task lookup. If the task is missing,
            // ArgumentException is thrown even when field errors were already collected.
            await ValidateAsync(request);
            var optionExistsJob = _spaceTasksService.GetSpaceTaskOption(space, jobId);
            return optionExistsJob.Match(oldJob =>
            {
                // When changing the project file is not allowed, any string difference from the
                // stored path adds an error.
                if (!canChangeProjectFile)
                {
                    if (oldJob.ProjectPath != request.ProjectFile)
                    {
                        this.dict["projectFile"] = "Changing project file is prohibited";
                    }
                }
                return this;
            }, () => throw new ArgumentException("Job not found"));
        }
        
        public virtual async Task<TaskEditValidator> ValidateCreateAsync(
            TaskUpdateRequestDto request)
        {
            await ValidateAsync(request);
            return this;
        }

        private async Task ValidateAsync(TaskUpdateRequestDto request)
        {
            this.dict.Clear();
            // The callback captures the project file's last write time in UTC.
            await RequireFileAsync("projectFile",
                request.ProjectFile,
                this.dict,
                 fileInfo =>
                 {
                     ProjectLastModifiedTimestamp = fileInfo.LastWriteTimeUtc;
                     return null;
                 });
            if (request.Parameters!=null)
            {
                var paramDict = new HashSet<string>();
                // Error keys carry a literal "$" before the index, so index 2 gives
                // "jobParameters.$2.name".
                for (var index = 0; index < request.Parameters.Count; index++)
                {
                    var param = request.Parameters[index];
                    if (string.IsNullOrWhiteSpace(param.Name))
                    {
                        this.dict[$"jobParameters.${index}.name"] = this.requiredFieldError;
                    }
                    else  if (param.Name.Contains("{") || param.Name.Contains("}"))
                    {
                        this.dict[$"jobParameters.${index}.name"] = "Special characters { and } are disallowed";
                    }

                    // The duplicate check runs after the name check and overwrites its message for
                    // that index. For names "a", "b", "a", index 2 gets "Already used".
                    if (paramDict.Contains(param.Name))
                    {
                        this.dict[$"jobParameters.${index}.name"] = "Already used";
                    }
                    else
                    {
                        paramDict.Add(param.Name);
                    }
                }
            }

            // The type is compared exactly, case included, with "FlushInfoFile" before a file path
            // is required.
            if (request.DiagnosticLogConfiguration.Type == "FlushInfoFile")
            {
                this.RequireField("diagnosticLogConfiguration.fullFilePath", 
                    request.DiagnosticLogConfiguration.FullFilePath, this.dict);
            }

            // A missing RetryOnFailure block counts as no retry.
            var retryType = request.RetryOnFailure?.RetryType ?? TaskOnFailureRetryTypeDto.None;
            switch (retryType)
            {
                case TaskOnFailureRetryTypeDto.None:
                    break;
                case TaskOnFailureRetryTypeDto.Retry:
                    {
                        if (request.RetryOnFailure?.RetryDelayTime?.Value == null)
                        {
                            this.dict["retryOnFailure.retryDelayTime.value"] = this.requiredFieldError;
                        }
                        else
                        {
                            var ts = TaskTimeSpanDtoMapper.BuildTaskTimeSpan(request.RetryOnFailure.RetryDelayTime);
                            // A delay too large for a TimeSpan is reported as exceeding 24 days.
                            // Below that, the minimum is 1 second, so a delay of 0 seconds is
                            // rejected.
                            if (!ts.IsConvertableIntoTimespan())
                            {
                                this.dict["retryOnFailure.retryDelayTime.value"] = "Can't exceed 24 days.";
                            }
                            else
                            {
                                var minRetryDelayTime = TimeSpan.FromSeconds(1);
                                if (ts.ToTimespan() < minRetryDelayTime)
                                {
                                    this.dict["retryOnFailure.retryDelayTime.value"] =
                                        $"Value must be greater than or equal to {minRetryDelayTime.TotalSeconds} seconds.";
                                }
                            }
                        }
                        
                        // Retry count must be 1 to 5 inclusive. A missing count is taken as 0 and
                        // gets "Is less than one."
                        if ((request.RetryOnFailure?.RetryTimes ?? 0) < 1 )
                        {
                            this.dict["retryOnFailure.retryTimes"] = "Is less than one.";
                        }
                        else if ((request.RetryOnFailure?.RetryTimes ?? 0) > 5)
                        {
                            this.dict["retryOnFailure.retryTimes"] = "Is more than five.";
                        }
                    }
                    break;
                // An unknown retry type throws rather than becoming a field error.
                default:
                    {
                        throw new NotSupportedException();
                    }
            }

            // A null group is accepted, and up to 100 characters are allowed.
            if (request.Group != null && request.Group.Length > 100)
            {
                this.dict["group"] = "Too long";
            }

            // Like RetryOnFailure, a missing RunTimeLimit block counts as no limit.
            switch (request.RunTimeLimit?.LimitType ?? TaskRunTimeLimitTypeDto.NoLimit)
            {
                case TaskRunTimeLimitTypeDto.NoLimit:
                    break;
                case TaskRunTimeLimitTypeDto.CancelAfter:
                case TaskRunTimeLimitTypeDto.FailAfter:
                    {
                        if (request.RunTimeLimit?.TaskTimeSpan.Value == null)
                        {
                            this.dict["runTimeLimit.value"] = this.requiredFieldError;
                        }
                        else
                        {
                            var ts = TaskTimeSpanDtoMapper.BuildTaskTimeSpan(request.RunTimeLimit.TaskTimeSpan);
                            
                            if (!ts.IsConvertableIntoTimespan())
                            {
                                this.dict["runTimeLimit.value"] = "The task timeout can't exceed 24 days.";
                            }
                            else
                            {
                                // The minimum comes from RunSessionConfig.MinimumTimeout, and the
                                // message shows it in seconds.
                                var minRuntimeLimit = RunSessionConfig.MinimumTimeout;
                                if (ts.ToTimespan() < minRuntimeLimit)
                                {
                                    this.dict["runTimeLimit.value"] = $"Value must be greater than or equal to {minRuntimeLimit.TotalSeconds} seconds.";
                                }
                            }
                        }
                        break;
                    }
                default:
                {
                    // An unknown limit type throws rather than becoming a field error.
                    throw new NotSupportedException();
                }
            }
        }
    }
}
