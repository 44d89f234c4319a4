/*
 * Converts scheduled jobs to and from the version 1 task DTOs. On the read side, the instance
 * Build assembles a TaskFullDto from a ServerJob. It hands the job's parameters to the private
 * Build, which matches each one against the project's assignable parameters and calls Detect for a
 * typed details DTO. Run-time limit, retry rule and diagnostic log go to their own private
 * builders. On the write side, UpdateFromDto overwrites a job in place from an update request,
 * using the public static BuildTaskRunTimeLimit and BuildTaskRetryOnFailure helpers. Variants that
 * no branch recognises throw NotSupportedException in both directions.
 */
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.DiagnosticLog;
using Morph.Server.Dto.V1.Tasks.Parameters;
using Morph.Server.Dto.V1.Tasks.RetryOnFailure;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.Dto.V1.Tasks.Schedules;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public class TaskDtoBuilder
    {
        /// <summary>
        /// Chooses the typed details DTO for one parameter by testing its runtime type in sequence,
        /// and the first matching test wins; a null parameter yields an empty Text DTO. In Legacy
        /// mode, checkbox, fixed list, multiple choice and column selector parameters all fall back
        /// to plain Text with the same serialized value, while Extended mode keeps their structured
        /// form. Any subtype not tested here throws NotSupportedException.
        /// </summary>
        public static ProjectTypedParameterDetailsDto Detect(MorphParameter p, string serializedParameterValue, ParameterConversationMode mode)
        {
            if (p == null) return new ProjectTypedParameterDetailsDto.Text("");

            if (p is MorphParameterText)
            {
                var morphParameterText = (MorphParameterText)p;
                // Only the text kind carries the multi-line flag from the project definition.
                return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue, multiLine: morphParameterText.MultiLine);
            }
            if (p is MorphParameterDate) return new ProjectTypedParameterDetailsDto.Date(serializedParameterValue);
            if (p is MorphParameterFolderPath) return new ProjectTypedParameterDetailsDto.FolderPath(serializedParameterValue);
            if (p is MorphParameterFilePath) return new ProjectTypedParameterDetailsDto.FilePath(serializedParameterValue);
            if (p is MorphParameterCalculated) return new ProjectTypedParameterDetailsDto.Calculated(serializedParameterValue);
            if (p is MorphParameterCheckbox)
            {
                if (mode == ParameterConversationMode.Extended) return new ProjectTypedParameterDetailsDto.Checkbox(serializedParameterValue);
                return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);
            }
            if (p is MorphParameterFixedList paramFixedList)
            {
                if (mode == ParameterConversationMode.Extended) return new ProjectTypedParameterDetailsDto.FixedList(serializedParameterValue, ToParameterValueListDto(paramFixedList.PossibleValues));
                return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);
            }
            if (p is MorphParameterMultipleChoice paramMultiChoice)
            {
                // The multiple choice DTO gets the stored value, the currently selected values,
                // the possible values and the separator string together, so the client can split
                // or rebuild the value.
                if (mode == ParameterConversationMode.Extended) return new ProjectTypedParameterDetailsDto.MultipleChoice(serializedParameterValue, paramMultiChoice.SelectedValues, ToParameterValueListDto(paramMultiChoice.PossibleValues), paramMultiChoice.SeparatorString);
                return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);
            }
            // Upload constraints (file count range, size limit in KB, allowed extensions and
            // whether types are restricted) are passed through in both modes; uploads never fall
            // back to Text.
            if (p is MorphParameterUploads paramUploads) return new ProjectTypedParameterDetailsDto.Uploads(serializedParameterValue, paramUploads.MinFileCount, paramUploads.MaxFileCount, paramUploads.MaxFileSizeKB, paramUploads.AllowedExtensions, paramUploads.RestrictFileTypes);
            if (p is MorphParameterColumnSelector paramColSelect)
            {
                if (mode == ParameterConversationMode.Extended) return new ProjectTypedParameterDetailsDto.ColumnSelector(serializedParameterValue, ToDtoMode(paramColSelect.Mode), paramColSelect.SeparatorString, paramColSelect.SelectedValues);
                return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);
            }
            throw new NotSupportedException("Unable to detect ParameterType from ParameterBase");
        }

        /// <summary>
        /// Maps each of the four column selector modes one to one; any other value throws with the
        /// unexpected value in the message.
        /// </summary>
        private static ColumnSelectorModeDto ToDtoMode(ColumnSelectorParameterMode mode) => mode switch
        {
            ColumnSelectorParameterMode.SingleColumnSelector => ColumnSelectorModeDto.SingleColumn,
            ColumnSelectorParameterMode.MultipleColumnSelector => ColumnSelectorModeDto.MultipleColumn,
            ColumnSelectorParameterMode.ColumnDataSource => ColumnSelectorModeDto.ColumnDataSource,
            ColumnSelectorParameterMode.ColumnNamesSource => ColumnSelectorModeDto.ColumnNamesSource,
            _ => throw new NotSupportedException($"Unsupported {nameof(ColumnSelectorParameterMode)}: {mode}"),
        };

        /// <summary>
        /// Projects each possible value to a value/label DTO, keeping the order; a null array
        /// throws instead of producing an empty list.
        /// </summary>
        private static MorphParameterValueListItemDto[] ToParameterValueListDto(MorphParameterValueListItem[] values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));

            return values
                .Select(x => new MorphParameterValueListItemDto(x.Value, x.Label))
                .ToArray();
        }

        /// <summary>
        /// Legacy selects the reduced parameter shapes in Detect, Extended the structured ones.
        /// </summary>
        public enum ParameterConversationMode { Legacy, Extended }

        /// <summary>
        /// Builds one parameter DTO per job parameter, in the collection's order. When project
        /// details are present, each job parameter is matched by exact name to the first assignable
        /// parameter with that name, which supplies its type, display name and note. A job
        /// parameter with no match still appears, as plain Text without display name or note set.
        /// When details are absent, every parameter is plain Text in either mode.
        /// </summary>
        private static TaskProjectParameterDto[] Build(Scheduler.JobParameterCollection jobParameterCollection,
            Microsoft.FSharp.Core.FSharpOption<MorphProjectDetails> projectDetails, ParameterConversationMode mode)
        {
            if (jobParameterCollection == null) throw new ArgumentNullException(nameof(jobParameterCollection));

            return projectDetails.Match(
                onSome: p =>
                {
                    // The array is sized from Count, and each iteration of the loop fills exactly
                    // one slot through idx.
                    var result = new TaskProjectParameterDto[jobParameterCollection.Count];
                    var idx = 0;
                    foreach (var parameter in jobParameterCollection)
                    {
                        TaskProjectParameterDto parameterDto;
                        // For example, with job parameters A and B and a project that defines only
                        // B, A becomes Text holding its stored value, and B gets B's project type,
                        // display name and note.
                        var parameterDetails = p.AssignableParameters.FirstOrDefault(x => x.Name == parameter.Name);
                        if (parameterDetails != null)
                        {
                            parameterDto = new(parameterDetails.Name, Detect(parameterDetails, parameter.Value, mode))
                            {
                                DisplayName = parameterDetails.DisplayName,
                                Note = parameterDetails.Note
                            };
                        }
                        else if (mode == ParameterConversationMode.Extended)
                        {
                            parameterDto = new(parameter.Name, new ProjectTypedParameterDetailsDto.Text(parameter.Value));
                        }
                        else
                        {
                            parameterDto = new(parameter.Name, new ProjectTypedParameterDetailsDto.Text(parameter.Value));
                        }

                        result[idx++] = parameterDto;
                    }
                    return result;
                },
                onNone: () =>
                {
                    return jobParameterCollection.Select(x =>
                    {
                        _ = mode;
                        return new TaskProjectParameterDto(x.Name, new ProjectTypedParameterDetailsDto.Text(x.Value));
                    }).ToArray();
                }
            );
        }

        /// <summary>
        /// Checks triggerDataModel before the job, so a null trigger array throws even when the job
        /// is null; a null job otherwise yields null. activeComputationsCount is used only to
        /// compute IsRunnable, and jobTriggeringUri is exposed as ReloadWebhookUrl.
        /// </summary>
        public TaskFullDto Build(ITriggerDtoMapper triggerDtoMapper, ServerJob job,
            Microsoft.FSharp.Core.FSharpOption<MorphProjectDetails> projectDetails, ParameterConversationMode mode,
            int activeComputationsCount, string jobTriggeringUri, FSLogic.Models.Triggers.TriggerDataModel[] triggerDataModel)
        {
            if (triggerDataModel == null) throw new ArgumentNullException(nameof(triggerDataModel));
            if (job == null) return null;

            var dto = new TaskFullDto();

            dto.Enabled = !job.IsDisabled;
            dto.GenerateReport = job.GenerateReport;
            dto.Id = job.ID;
            dto.Parameters = Build(job.Parameters, projectDetails, mode);
            dto.ProjectFile = job.ProjectPath;
            dto.Note = job.Note;
            dto.IsGetTriggerEnabled = job.IsGetTriggerEnabled;
            dto.PromptParameters = job.PromptParameters;
            // With no project details, AcceptsUploads is false.
            dto.AcceptsUploads = projectDetails.Match(onSome: p => p.AcceptsUploads, onNone: () => false);

            // The job holds a single schedule, which is wrapped as a one-element array.
            dto.Schedules = new ScheduleBaseDto[] { ScheduleDtoBuilder.ToDto(job.Schedule) };
            dto.Name = job.ProjectName;

            dto.RunTimeLimit = BuildRunTimeLimitDto(job.TaskRunTimeLimit);
            dto.RetryOnFailure = BuildRetryOnFailure(job.RetryOnFailure);
            dto.DiagnosticLogConfiguration = BuildDiagnosticLogConfigurationDto(job.DiagnosticLog);
            dto.NextRunText = job.NextRunText;
            dto.SimultaneousRuns = job.SimultaneousRuns.AsRawValue();
            dto.IsRunnable = job.IsRunnable(activeComputationsCount);
            dto.ReloadWebhookUrl = jobTriggeringUri;
            // The group name is turned into a string when present, and NoneAsEmptyString handles
            // the case where the job has no group.
            dto.Group = job.Group.OptionMap(x => x.AsString()).NoneAsEmptyString();

            // Each trigger model is mapped with TriggerSegmentDto.None and keeps its input order;
            // an empty array gives an empty trigger list.
            dto.Triggers = triggerDataModel.Select(x => triggerDtoMapper.ToDto(TriggerSegmentDto.None, x)).ToArray();
            return dto;
        }
        /// <summary>
        /// Only the no-retry rule and the equal-interval retry rule are recognised; the delay is
        /// converted by TaskTimeSpanDtoMapper.
        /// </summary>
        private TaskRetryOnFailureConfigDto BuildRetryOnFailure(TaskRetryOnFailureBase retryOnFailure)
        {
            if (retryOnFailure == null) throw new ArgumentNullException(nameof(retryOnFailure));

            switch (retryOnFailure)
            {
                case NoRetry _:
                    return TaskRetryOnFailureConfigDto.NoRetry();
                case NTimesEqualIntervalRetry rule:
                    return new TaskRetryOnFailureConfigDto()
                    {
                        RetryTimes = rule.RetryTimes,
                        RetryType = TaskOnFailureRetryTypeDto.NTimesEqualInterval,
                        RetryDelayTime = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(rule.RetryDelayTime)
                    };
                default:
                    throw new NotSupportedException();
            }
        }

        private TaskDiagnosticLogConfigurationDto BuildDiagnosticLogConfigurationDto(Morph.Server.FSLogic.Models.DiagnosticLog config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            switch (config)
            {
                // The disabled check comes first, so a disabled config returns the Disabled DTO
                // before its type is tested against FlushInfoFile.
                case var _ when config.IsDisabled:
                    return new TaskDiagnosticLogConfigurationDto(new TaskDiagnosticLogConfigurationDetailsDto.Disabled());
                case DiagnosticLog.FlushInfoFile console:
                    // The flush-info-file path is copied unchanged into the DTO.
                    return new TaskDiagnosticLogConfigurationDto(new TaskDiagnosticLogConfigurationDetailsDto.FlushInfoFile(console.fullFilePath));
            }

            throw new NotSupportedException("specified diagnostic log config is not supported");
        }

        /// <summary>
        /// The cancel and fail kinds share the same time span conversion and differ only in
        /// LimitType.
        /// </summary>
        private TaskRunTimeLimitConfigDto BuildRunTimeLimitDto(TaskRunTimeLimitBase taskRunTimeLimit)
        {
            if (taskRunTimeLimit == null) throw new ArgumentNullException(nameof(taskRunTimeLimit));

            switch (taskRunTimeLimit)
            {
                case TaskRunTimeNoLimit _:
                    return TaskRunTimeLimitConfigDto.NoLimit();
                case TaskRunTimeCancelAfter cancel:
                    return new TaskRunTimeLimitConfigDto
                    {
                        LimitType = TaskRunTimeLimitTypeDto.CancelAfter,
                        TaskTimeSpan = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(cancel.TaskTimeSpan)
                    };
                case TaskRunTimeFailAfter fail:
                    return new TaskRunTimeLimitConfigDto
                    {
                        LimitType = TaskRunTimeLimitTypeDto.FailAfter,
                        TaskTimeSpan = TaskTimeSpanDtoMapper.BuildTaskTimeSpanDto(fail.TaskTimeSpan)
                    };
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Applies an update request to a job in place. Generate report, project path, note, the
        /// GET trigger flag and the group are overwritten on every call. Parameters, the prompt
        /// flag, run-time limit, retry rule, diagnostic log and simultaneous runs change only when
        /// the request supplies them.
        /// </summary>
        public void UpdateFromDto(ServerJob job, TaskUpdateRequestDto jobDto)
        {
            job.GenerateReport = jobDto.GenerateReport;
            job.ProjectPath = jobDto.ProjectFile;
            job.Note = jobDto.Note;
            job.IsGetTriggerEnabled = jobDto.IsGetTriggerEnabled;

            // A null Parameters list keeps the job's existing parameters. A supplied list, even an
            // empty one, replaces them, with null names and values stored as empty strings and an
            // empty third argument for each.
            var parameters = jobDto.Parameters?.Select(x => new JobParameter(x.Name ?? "", x.Value ?? "", "")).ToList();
            if (parameters != null)
            {
                job.Parameters = new JobParameterCollection(parameters);
            }

            if (jobDto.PromptParameters.HasValue)
            {
                job.PromptParameters = jobDto.PromptParameters.Value;
            }
            // This runs after the prompt flag is applied, so a job left with no parameters never
            // prompts. For example, a request with Parameters = [] and PromptParameters = true
            // ends with PromptParameters false.
            if (job.Parameters.Count == 0)
            {
                job.PromptParameters = false;
            }

            if (jobDto.RunTimeLimit != null)
            {
                job.TaskRunTimeLimit = BuildTaskRunTimeLimit(jobDto.RunTimeLimit);
            }

            if (jobDto.RetryOnFailure != null)
            {
                job.RetryOnFailure = BuildTaskRetryOnFailure(jobDto.RetryOnFailure);
            }

            if (jobDto.DiagnosticLogConfiguration != null)
            {
                job.DiagnosticLog = BuildDiagnosticLogConfiguration(jobDto.DiagnosticLogConfiguration);
            }
            if (jobDto.SimultaneousRuns.HasValue)
            {
                // The raw number is parsed with ParseRaw, and the read side reports it with
                // AsRawValue.
                job.SimultaneousRuns = SimultaneousRuns.ParseRaw(jobDto.SimultaneousRuns.Value);
            }
            // The group is replaced on every update, and a null group from the request is passed
            // to NewFromNullableString as it is.
            job.Group = JobGroupName.NewFromNullableString(jobDto.Group);
        }

        /// <summary>
        /// A switch on a string compares exactly and is case-sensitive, so only the type names
        /// "Disabled" and "FlushInfoFile" are accepted. FullFilePath is read only for the
        /// flush-info-file type.
        /// </summary>
        private DiagnosticLog BuildDiagnosticLogConfiguration(TaskDiagnosticLogConfigurationUpdateDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            switch (dto.Type)
            {
                case "Disabled":
                    return DiagnosticLog.Disabled;
                case "FlushInfoFile":
                    return DiagnosticLog.NewFlushInfoFile(dto.FullFilePath);
                default:
                    throw new NotSupportedException("Specified DiagnosticLog configuration is not supported");
            }
        }

        /// <summary>
        /// Turns a run-time limit DTO back into the model; TaskTimeSpan is converted only for the
        /// cancel and fail kinds and is ignored for NoLimit.
        /// </summary>
        public static TaskRunTimeLimitBase BuildTaskRunTimeLimit(TaskRunTimeLimitConfigDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            return dto.LimitType switch
            {
                TaskRunTimeLimitTypeDto.NoLimit => new TaskRunTimeNoLimit(),
                TaskRunTimeLimitTypeDto.CancelAfter => new TaskRunTimeCancelAfter(TaskTimeSpanDtoMapper.BuildTaskTimeSpan(dto.TaskTimeSpan)),
                TaskRunTimeLimitTypeDto.FailAfter => new TaskRunTimeFailAfter(TaskTimeSpanDtoMapper.BuildTaskTimeSpan(dto.TaskTimeSpan)),
                _ => throw new NotSupportedException(),
            };
        }

        /// <summary>
        /// Turns a retry DTO back into the model; RetryTimes and RetryDelayTime are read only for
        /// the equal-interval type.
        /// </summary>
        public static TaskRetryOnFailureBase BuildTaskRetryOnFailure(TaskRetryOnFailureConfigDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));

            switch (dto.RetryType)
            {
                case TaskOnFailureRetryTypeDto.NoRetry:
                    return new NoRetry();
                case TaskOnFailureRetryTypeDto.NTimesEqualInterval:
                    // A missing RetryTimes becomes 0 retries, while RetryDelayTime is passed to
                    // the time span mapper without a null check here.
                    return new NTimesEqualIntervalRetry(
                        dto.RetryTimes ?? 0,
                        TaskTimeSpanDtoMapper.BuildTaskTimeSpan(dto.RetryDelayTime)
                    );
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
