/*
 * Converts scheduler jobs into web-console DTOs and applies update requests back onto them.
 * Build(ServerJob, ...) assembles a JobFullDto. Its job parameters go through the private Build
 * overload, which matches each stored parameter by name against the project's declared parameters
 * and calls Detect to choose a typed details DTO. Run-time limits, time spans and diagnostic log
 * settings each have their own switch-based converter, and unknown subtypes throw
 * NotSupportedException. UpdateFromDto goes the other way, copying request fields onto an existing
 * ServerJob and reusing the public static BuildTaskRunTimeLimit and BuildTaskTimeSpan converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.ProjectServices;
using Morph.Server.Dto.V1.Jobs;
using Morph.Server.FSLogic.Extensions;
using Morph.Server.FSLogic.Models;
using MorphParameterBase = Morph.Server.BusinessLogic.ComputingAgentsProviders.ProjectServices.MorphParameter;
using MorphParameterValueListItem = Morph.Server.BusinessLogic.ComputingAgentsProviders.ProjectServices.MorphParameterValueListItem;

namespace Morph.Server.WebConsole.DtoBuilders.V1 {
    public class JobDtoBuilder {
        /// <summary>
        /// Legacy makes Detect emit plain Text for checkbox, fixed-list and multiple-choice
        /// parameters, while Extended keeps their typed DTOs and option lists.
        /// </summary>
        public enum ParameterConvertationMode {
            Legacy,
            
            Extended
        }
        
        /// <summary>
        /// A null error, or one with no location, gives empty strings rather than nulls, so the DTO
        /// text fields are never null.
        /// </summary>
        public static ErrorInfo JobExecutionErrorToDto(Error error) { 
            return new ErrorInfo { 
                Description = error?.Message ?? string.Empty, 
                Location = error?.Location?.Description ?? string.Empty
            };
        }

        /// <summary>
        /// Chooses the details DTO from the runtime subtype of the project parameter and passes the
        /// stored serialized value through unchanged. For example, a Checkbox parameter holding
        /// "true" becomes Checkbox("true") in Extended mode and Text("true") in Legacy mode.
        /// </summary>
        public static ProjectTypedParameterDetailsDto Detect(
            MorphParameterBase p,
            string serializedParameterValue,
            ParameterConvertationMode mode
        )
        {
            // A null parameter gives an empty Text and discards serializedParameterValue.
            if (p == null) {
                return new ProjectTypedParameterDetailsDto.Text("");
            }

            switch (p) {
                case MorphParameterBase.Text _: 
                    return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);
                case MorphParameterBase.Date _:
                    return new ProjectTypedParameterDetailsDto.Date(serializedParameterValue);                
                case MorphParameterBase.FolderPath _:
                    return new ProjectTypedParameterDetailsDto.FolderPath(serializedParameterValue);
                case MorphParameterBase.FilePath _:
                    return new ProjectTypedParameterDetailsDto.FilePath(serializedParameterValue);
                case MorphParameterBase.Calculated _:
                    return new ProjectTypedParameterDetailsDto.Calculated(serializedParameterValue);

                case MorphParameterBase.Checkbox _:
                    
                    if (mode == ParameterConvertationMode.Extended) {
                        return new ProjectTypedParameterDetailsDto.Checkbox(serializedParameterValue);    
                    }
                    
                    return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);

                // The option list is converted only in Extended mode, so a null Values array
                // throws ArgumentNullException there but is ignored in Legacy mode.
                case MorphParameterBase.FixedList x:

                    if (mode == ParameterConvertationMode.Extended) {
                        return new ProjectTypedParameterDetailsDto.FixedList(
                            serializedParameterValue,
                            ToParameterValueListDto(x.Values)
                        );
                    }
                    
                    return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);

                case MorphParameterBase.MultipleChoice multipleChoice: 
                    
                    if (mode == ParameterConvertationMode.Extended) {
                        // The raw serialized value and the parameter's own Value are both passed,
                        // along with the option list and the separator string.
                        return new ProjectTypedParameterDetailsDto.MultipleChoice(
                            serializedParameterValue,
                            multipleChoice.Value,
                            ToParameterValueListDto(multipleChoice.Values),
                            multipleChoice.SeparatorString
                        );
                    }
                    
                    return new ProjectTypedParameterDetailsDto.Text(serializedParameterValue);

                // Any subtype not listed above throws, so a new parameter kind needs its own case
                // here before jobs using it can be shown.
                default:
                    throw new NotSupportedException("Unable to detect ParameterType from ParameterBase");
            }
            
        }

        /// <summary>
        /// Maps each item to a value/label pair, keeping the order. An empty array gives an empty
        /// array and a null array throws.
        /// </summary>
        static MorphParameterValueListItemDto[] ToParameterValueListDto(
            MorphParameterValueListItem[] values
        ) {
            if (values == null) {
                throw new ArgumentNullException(nameof(values));
            }

            return values
                .Select(x => new MorphParameterValueListItemDto(x.Value, x.Label))
                .ToArray();
        }

        /// <summary>
        /// Produces one DTO per job parameter, in collection order. With project details, each
        /// parameter is looked up by name among the project's parameters and the first match wins.
        /// Matched parameters get typed details plus DisplayName and Note, and unmatched ones fall
        /// back to Text in either mode.
        /// </summary>
        static TaskProjectParameterDto[] Build(
            JobParameterCollection jobParameterCollection,
            Microsoft.FSharp.Core.FSharpOption<MorphProjectDetails> projectDetails,
            ParameterConvertationMode mode
        )
        {
            if (jobParameterCollection == null) {
                throw new ArgumentNullException(nameof(jobParameterCollection));
            }


            return projectDetails.Match(
                p => {
                
                    // Each pass of the loop fills exactly one slot, so the array is full once the
                    // enumeration has yielded Count items.
                    var taskParameters = new TaskProjectParameterDto[jobParameterCollection.Count];
                    var currentTaskParameterIndex = 0;

                    foreach (var parameter in jobParameterCollection)
                    {
                        // The string == comparison is ordinal and case-sensitive, so "Date" and
                        // "date" do not match.
                        var morphParameter = p.Parameters.FirstOrDefault(x => x.Name == parameter.Name);

                        if (morphParameter != null) {
                            var projectParameter = new TaskProjectParameterDto(
                                morphParameter.Name,
                                detailsDto: Detect(morphParameter, parameter.Value, mode)
                            );

                            projectParameter.DisplayName = morphParameter.DisplayName;
                            projectParameter.Note = morphParameter.Note;
                            
                            taskParameters[currentTaskParameterIndex++] =  projectParameter;
                            
                        } else if (mode == ParameterConvertationMode.Extended) {

                            // A parameter the project no longer declares keeps its stored value as
                            // Text, with no DisplayName or Note.
                            var projectParameter = new TaskProjectParameterDto(
                                parameter.Name,
                                detailsDto: new ProjectTypedParameterDetailsDto.Text(parameter.Value)
                            );

                            taskParameters[currentTaskParameterIndex++] = projectParameter;
                        } else {
                            var projectParameter = new TaskProjectParameterDto(
                                parameter.Name,
                                detailsDto: new ProjectTypedParameterDetailsDto.Text(parameter.Value)
                            );

                            taskParameters[currentTaskParameterIndex++] = projectParameter;
                        }
                    }

                    return taskParameters;
                }, 
                () => {
                    // With no project details there is nothing to type against, so every parameter
                    // becomes Text whatever the mode.
                    return jobParameterCollection
                        .Select(x => {

                            return new TaskProjectParameterDto(
                                x.Name,
                                detailsDto: new ProjectTypedParameterDetailsDto.Text(x.Value)
                            );
                        })
                        .ToArray();
                }
            );
        }

        /// <summary>
        /// Returns null for a null job. Schedule, Errors, TaskRunTimeLimit and DiagnosticLog must
        /// be non-null, and the last two throw ArgumentNullException through their converters.
        /// </summary>
        public JobFullDto Build(ServerJob job, Microsoft.FSharp.Core.FSharpOption<MorphProjectDetails> projectDetails, ParameterConvertationMode mode) {
            if (job == null) {
                return null;
            }

            // The long cast truncates ExecutionDurationInSeconds, so 90.7 seconds becomes 90,
            // while ExecutionDuration keeps the exact TimeSpan.
            var d = new JobFullDto {
                Enabled = !job.IsDisabled,
                GenerateReport = job.GenerateReport,
                JobId = job.ID.ToString("D"),
                JobParameters = Build(job.Parameters, projectDetails, mode),
                ProjectFile = job.ProjectPath,
                Note = job.Note,
                IsGetTriggerEnabled = job.IsGetTriggerEnabled,
                PromptParameters = job.PromptParameters,
                Schedule = new JobScheduleDtoBuilder().Build(job.Schedule),
                Name = job.ProjectName,
                ScheduleAsText = job.Schedule.Description,
                Status = job.Status.ToString(),
                StatusText = job.StatusText,
                IsRunning = job.IsRunning,
                ExecutionDurationInSeconds = (long)job.TaskExecutionDuration.TotalSeconds,
                ExecutionDuration = job.TaskExecutionDuration,
                Errors = job.Errors.Select(JobExecutionErrorToDto).ToList(),
                RunTimeLimit = BuildRunTimeLimitDto(job.TaskRunTimeLimit),
                DiagnosticLogConfiguration = BuildDiagnosticLogConfigurationDto(job.DiagnosticLog)
            };

            return d;
        }

        /// <summary>
        /// The disabled guard is tested first, so any config reporting IsDisabled maps to Disabled
        /// before its subtype is examined. FlushInfoFile keeps its full path, and anything else
        /// throws.
        /// </summary>
        TaskDiagnosticLogConfigurationDto BuildDiagnosticLogConfigurationDto(DiagnosticLog config)
        {
            if (config == null) {
                throw new ArgumentNullException(nameof(config));
            }

            switch (config) {
                case DiagnosticLog disabledConfig when disabledConfig.IsDisabled:
                    return new TaskDiagnosticLogConfigurationDto(
                        new TaskDiagnosticLogConfigurationDetailsDto.Disabled()
                    );
                case DiagnosticLog.FlushInfoFile fullFileConfig:
                    return new TaskDiagnosticLogConfigurationDto(
                        new TaskDiagnosticLogConfigurationDetailsDto.FlushInfoFile(
                            fullFilePath: fullFileConfig.fullFilePath
                        )
                    );
                default:
                    throw new NotSupportedException("specified diagnostic log config is not supported");
            }
        }

        /// <summary>
        /// Maps each limit subtype to a LimitType. Cancel and FailWithTimeoutError also convert
        /// their time span, NoLimit uses the DTO's own factory, and other subtypes throw.
        /// </summary>
        TaskRunTimeLimitConfigDto BuildRunTimeLimitDto(TaskRunTimeLimitBase taskRunTimeLimit) {
            if (taskRunTimeLimit == null) {
                throw new ArgumentNullException(nameof(taskRunTimeLimit));
            }

            switch (taskRunTimeLimit) {
                case TaskRunTimeNoLimit _:
                    return TaskRunTimeLimitConfigDto.NoLimit();
                    
                case TaskRunTimeCancelAfter limit:

                    return new TaskRunTimeLimitConfigDto {
                        LimitType =  TaskRunTimeLimitTypeDto.Cancel,
                        TaskTimeSpan = BuildTaskTimeSpanDto(limit.TaskTimeSpan)
                    };

                case TaskRunTimeFailAfter limit:
                    return new TaskRunTimeLimitConfigDto {
                        LimitType = TaskRunTimeLimitTypeDto.FailWithTimeoutError,
                        TaskTimeSpan = BuildTaskTimeSpanDto(limit.TaskTimeSpan)
                    };

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Keeps the unit and the number without normalizing them, so Minutes 5 becomes Measurement
        /// Minutes with Value 5 rather than 300 seconds.
        /// </summary>
        TaskTimeSpanDto BuildTaskTimeSpanDto(TaskTimeSpan taskTimeSpan) {
            if (taskTimeSpan == null) {
                throw new ArgumentNullException(nameof(taskTimeSpan));
            }
            
            switch (taskTimeSpan) {
                case TaskTimeSpan.Seconds seconds:
                    return new TaskTimeSpanDto {
                        Measurement = TaskRunTimeLimitMeasurementDto.Seconds,
                        Value = seconds.value
                    };
                case TaskTimeSpan.Minutes minutes:
                    return new TaskTimeSpanDto {
                        Measurement = TaskRunTimeLimitMeasurementDto.Minutes,
                        Value = minutes.value
                    };
                case TaskTimeSpan.Hours hours:
                    return new TaskTimeSpanDto {
                        Measurement = TaskRunTimeLimitMeasurementDto.Hours,
                        Value = hours.value
                    };
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// GenerateReport, ProjectPath, Note and IsGetTriggerEnabled are always overwritten, even
        /// with nulls. Parameters, the prompt flag, the run-time limit and the diagnostic log
        /// change only when the request supplies them. The schedule is always replaced by whatever
        /// ExtractSchedule returns.
        /// </summary>
        public void UpdateFromDto(ServerJob job, JobUpdateRequestDto jobDto) {
            job.GenerateReport = jobDto.GenerateReport;
            job.ProjectPath = jobDto.ProjectFile;
            job.Note = jobDto.Note;
            job.IsGetTriggerEnabled = jobDto.IsGetTriggerEnabled;
            
            // A null JobParameters list leaves the existing parameters untouched. Null names or
            // values inside it become empty strings.
            List<JobParameter> parameters = jobDto.JobParameters?
                .Select(x => new JobParameter(x.Name ?? string.Empty, x.Value ?? string.Empty))
                .ToList();


            if (parameters != null) {
                job.Parameters = new JobParameterCollection(parameters);
            }
            
            job.Schedule = new JobScheduleDtoBuilder().ExtractSchedule(jobDto);

            if (jobDto.PromptParameters != null) {
                job.PromptParameters = jobDto.PromptParameters.Value;
            }

            // This runs after the parameters are replaced, so it tests the new collection: a job
            // with no parameters never prompts, even when the request explicitly sent true.
            if (job.Parameters.Count == 0) {
                job.PromptParameters = false;
            }

            if (jobDto.RunTimeLimit != null) {
                job.TaskRunTimeLimit = BuildTaskRunTimeLimit(jobDto.RunTimeLimit);
            }

            if (jobDto.DiagnosticLogConfiguration != null) {
                job.DiagnosticLog = BuildDiagnosticLogConfiguration(jobDto.DiagnosticLogConfiguration);
            }
        }

        /// <summary>
        /// Type is matched against the exact, case-sensitive strings "Disabled" and
        /// "FlushInfoFile". Any other value, including null, throws NotSupportedException.
        /// </summary>
        DiagnosticLog BuildDiagnosticLogConfiguration(TaskDiagnosticLogConfigurationUpdateDto dto)
        {
            if (dto == null) {
                throw new ArgumentNullException(nameof(dto));
            }

            switch (dto.Type) {
                case "Disabled":
                    return DiagnosticLog.Disabled;
                case "FlushInfoFile":
                    return DiagnosticLog.NewFlushInfoFile(dto.FullFilePath);
                
                default: throw new NotSupportedException("Specified DiagnosticLog configuration is not supported");
            }
        }

        #region DTO -> Scheduler (public for reuse)

        /// <summary>
        /// A null Value throws ArgumentException before the unit is examined. The number goes into
        /// the time span as given, with no range check.
        /// </summary>
        public static TaskTimeSpan BuildTaskTimeSpan(TaskTimeSpanDto dto) {
            if (dto == null) {
                throw new ArgumentNullException(nameof(dto));
            }

            double value = dto.Value ?? throw new ArgumentException("TaskTimeSpanDto value is null", nameof(dto));

            switch (dto.Measurement) {
                case TaskRunTimeLimitMeasurementDto.Seconds:
                    return TaskTimeSpan.NewSeconds(value);
                case TaskRunTimeLimitMeasurementDto.Minutes:
                    return TaskTimeSpan.NewMinutes(value);
                case TaskRunTimeLimitMeasurementDto.Hours:
                    return TaskTimeSpan.NewHours(value);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// NoLimit ignores TaskTimeSpan. Cancel and FailWithTimeoutError need a non-null
        /// TaskTimeSpan with a Value, otherwise BuildTaskTimeSpan throws.
        /// </summary>
        public static TaskRunTimeLimitBase BuildTaskRunTimeLimit(TaskRunTimeLimitConfigDto dto) {
            if (dto == null) {
                throw new ArgumentNullException(nameof(dto));
            }

            switch (dto.LimitType) {
                case TaskRunTimeLimitTypeDto.NoLimit:
                    return new TaskRunTimeNoLimit();
                case TaskRunTimeLimitTypeDto.Cancel:
                    return new TaskRunTimeCancelAfter(taskTimeSpan: BuildTaskTimeSpan(dto.TaskTimeSpan));
                case TaskRunTimeLimitTypeDto.FailWithTimeoutError:
                    return new TaskRunTimeFailAfter(taskTimeSpan: BuildTaskTimeSpan(dto.TaskTimeSpan));
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion
        
    }
}
