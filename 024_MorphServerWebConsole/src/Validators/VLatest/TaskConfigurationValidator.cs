/*
 * Validates a task create or edit payload and collects every problem in one dictionary keyed by
 * camelCase field path, then resolves the task owner into the same dictionary. Both entry points
 * run ValidateAsync, which clears earlier results. It checks TaskMode and both mode sections, the
 * parameter lists, the file-system paths of the selected mode through the base class helpers, and
 * the shared settings. Edit first loads the existing job and may forbid changing the mode or
 * target file. Callers read IsValid, GetErrors, ResolvedOwner and ProjectLastModifiedTimestamp
 * after awaiting one entry point.
 */
namespace Morph.Server.WebConsole.Validators.VLatest
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Server.BusinessLogic.Services.ComputingAgents;
    using Morph.Server.FSLogic;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.Exceptions;
    using Morph.Server.Dto.V1.Owners;
    using Morph.Server.Dto.V1.Tasks;
    using Morph.Server.Dto.V1.Tasks.Python;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Validates task create/edit payloads:
    /// TaskMode + nested ModeConfigurations (Morph + Python always).
    /// Project, script and directory paths are checked through the agent file system.
    /// </summary>
    public class TaskConfigurationValidator : BaseFileSystemValidator
    {
        private readonly ISpaceTasksService _spaceTasksService;

        private readonly IOwnerResolutionService _ownerResolutionService;

        private readonly IOwnerPresentationService _ownerPresentationService;

        private readonly InitiatorContext _initiatorContext;

        /// <summary>
        /// Keys come from FieldPath.Of; for example, PythonEnvironmentTypeField is
        /// modeConfigurations.python.executionSettings.environmentType.
        /// </summary>
        private static readonly string TaskModeField = FieldPath.Of("TaskMode");

        private static readonly string ModeConfigurationsField = FieldPath.Of("ModeConfigurations");

        private static readonly string MorphSectionField = FieldPath.Of("ModeConfigurations", "MorphProject");

        private static readonly string PythonSectionField = FieldPath.Of("ModeConfigurations", "Python");

        private static readonly string MorphProjectFileField = FieldPath.Of("ModeConfigurations", "MorphProject", "ProjectFile");

        private static readonly string MorphParametersField = FieldPath.Of("ModeConfigurations", "MorphProject", "Parameters");

        private static readonly string PythonScriptFileField = FieldPath.Of("ModeConfigurations", "Python", "ScriptFile");

        private static readonly string PythonParametersField = FieldPath.Of("ModeConfigurations", "Python", "Parameters");

        private static readonly string PythonEnvironmentTypeField = FieldPath.Of("ModeConfigurations", "Python", "ExecutionSettings", "EnvironmentType");

        private static readonly string PythonWorkingDirectoryModeField = FieldPath.Of("ModeConfigurations", "Python", "ExecutionSettings", "WorkingDirectoryMode");

        private static readonly string PythonVirtualEnvField = FieldPath.Of("ModeConfigurations", "Python", "ExecutionSettings", "VirtualEnvPath");

        private static readonly string PythonWorkingDirField = FieldPath.Of("ModeConfigurations", "Python", "ExecutionSettings", "WorkingDirectory");

        /// <summary>
        /// The file system goes to the base class for the path checks. The tasks service is used
        /// only for the job lookup on edit, and the owner services and initiator context only for
        /// owner resolution.
        /// </summary>
        public TaskConfigurationValidator(IAgentFileSystem agentFileSystem, ISpaceTasksService spaceTasksService, IOwnerResolutionService ownerResolutionService, IOwnerPresentationService ownerPresentationService, InitiatorContext initiatorContext) : base(agentFileSystem)
        {
            _spaceTasksService = spaceTasksService;
            _ownerResolutionService = ownerResolutionService;
            _ownerPresentationService = ownerPresentationService;
            _initiatorContext = initiatorContext;
        }

        /// <summary>
        /// Set from the UTC last-write time of the Morph project or Python script file checked for
        /// the selected mode, through the callback handed to RequireFileAsync.
        /// </summary>
        public FSharpOption<DateTime> ProjectLastModifiedTimestamp { get; private set; }

        /// <summary>
        /// Owner resolved across the whole payload:
        /// - request.Owner  ⇒ the requested owner.
        /// - request.Owner omitted ⇒ the creator on create, the job's current owner on edit.
        /// Unresolved (no owner + no view) on an invalid payload.
        /// </summary>
        public OwnerAssignment ResolvedOwner { get; private set; } = OwnerAssignmentValidation.Unresolved;

        /// <summary>
        /// Shared error sink holding one message per field path, so a later write to the same key
        /// replaces the earlier one. The shared-settings helpers and owner resolution write into it
        /// too.
        /// </summary>
        private readonly Dictionary<string, string> dict = new Dictionary<string, string>();

        /// <summary>
        /// Owner errors land in the same dictionary, so this reflects them only after an entry
        /// point has finished.
        /// </summary>
        public virtual bool IsValid => dict.Count == 0;

        /// <summary>
        /// Turns each dictionary entry into a Generic FieldError and hands back a read-only view.
        /// </summary>
        public IList<FieldError> GetErrors()
        {
            var errors = new List<FieldError>();
            errors.AddRange(dict.Select(x => new FieldError(x.Key, x.Value, FieldErrorType.Generic)));

            return errors.AsReadOnly();
        }

        /// <summary>
        /// Owner resolution runs after the configuration checks. With an Owner in the payload, its
        /// syntax is still checked, but the resolver is called only when no other error was found.
        /// With no Owner, the creator is used unless errors exist.
        /// </summary>
        public virtual async Task<TaskConfigurationValidator> ValidateCreateAsync(TaskConfigurationUpdateRequestDto request, CancellationToken cancellationToken = default)
        {
            await ValidateAsync(request, cancellationToken);
            ResolvedOwner = await OwnerAssignmentValidation.ResolveForCreateAsync(
                _ownerResolutionService, _ownerPresentationService, _initiatorContext, request, dict, cancellationToken);
            return this;
        }

        public virtual async Task<TaskConfigurationValidator> ValidateEditAsync(IServerSpace space, Guid jobId, bool canChangeProjectFile, TaskConfigurationUpdateRequestDto request, CancellationToken cancellationToken = default)
        {
            // The job lookup comes first and throws ArgumentException when the job is absent,
            // before any field is validated.
            var oldJob = _spaceTasksService.GetSpaceTaskOption(space, jobId).Match(j => j, () => { throw new ArgumentException("Job not found"); }) ;

            await ValidateAsync(request, cancellationToken);

            // Runs after ValidateAsync, because ValidateAsync clears the dictionary and would drop
            // these errors.
            if (!canChangeProjectFile)
            {
                ValidateTargetPathUnchanged(oldJob, request);
            }

            // The job's current owner is passed as the current owner. As with create, the resolver
            // is skipped when errors already exist.
            await ResolveOwnerAsync(request, oldJob.Owner, cancellationToken);

            return this;
        }

        private void ValidateTargetPathUnchanged(ServerJob oldJob, TaskConfigurationUpdateRequestDto request)
        {
            // An undefined TaskMode is skipped here, since ValidateAsync has already flagged it as
            // Unknown value.
            if (request.TaskMode.HasValue)
            {
                if (Enum.IsDefined(typeof(TaskModeDto), request.TaskMode.Value))
                {
                    // The DTO mode is mapped to the internal mode before it is compared with the
                    // stored job's mode.
                    if (!DtoBuilders.V1.PythonTaskDtoMapper.ToInternal(request.TaskMode.Value).Equals(oldJob.TaskMode))
                    {
                        dict[TaskModeField] = "Changing project file is prohibited";
                    }
                }
            }

            var morphMode = request.ModeConfigurations?.MorphProject;
            if (morphMode is object)
            {
                // Both sections are compared whatever the mode, with a null path read as empty.
                // This write can replace an earlier not-found or extension message on the same
                // key.
                if (((morphMode.ProjectFile) ?? string.Empty) != oldJob.MorphConfig.ProjectPath)
                {
                    dict[MorphProjectFileField] = "Changing project file is prohibited";
                }
            }

            var pythonMode = request.ModeConfigurations?.Python;
            if (pythonMode is object)
            {
                if (((pythonMode.ScriptFile) ?? string.Empty) != oldJob.PythonConfig.Settings.ScriptPath)
                {
                    dict[PythonScriptFileField] = "Changing project file is prohibited";
                }
            }
        }

        private async Task ValidateAsync(TaskConfigurationUpdateRequestDto request, CancellationToken cancellationToken)
        {
            // Clearing here and resetting the owner lets one instance be validated again without
            // carrying over errors or a resolved owner.
            dict.Clear();

            ResolvedOwner = OwnerAssignmentValidation.Unresolved;

            // A missing TaskMode and one outside the enum get different messages.
            if (request.TaskMode is null)
            {
                dict[TaskModeField] = requiredFieldError;
            }
            else if (!Enum.IsDefined(typeof(TaskModeDto), request.TaskMode.Value))
            {
                dict[TaskModeField] = "Unknown value";
            }

            var morphMode = request.ModeConfigurations?.MorphProject;
            var pythonMode = request.ModeConfigurations?.Python;

            // Both sections are required whatever TaskMode says; only the path checks further down
            // depend on the mode.
            if (request.ModeConfigurations is null)
            {
                dict[ModeConfigurationsField] = requiredFieldError;
            }
            else
            {
                if (morphMode is null)
                {
                    dict[MorphSectionField] = requiredFieldError;
                }
                if (pythonMode is null)
                {
                    dict[PythonSectionField] = requiredFieldError;
                }
            }

            // Parameter checks run for every section that is present, even one the selected mode
            // does not use.
            if (morphMode is object)
            {
                TaskSharedSettingsValidation.ValidateFlatParameterNames(morphMode.Parameters, MorphParametersField, dict);
            }
            if (pythonMode is object)
            {
                ValidatePythonEnums(pythonMode);
                ValidatePythonParameters(pythonMode.Parameters);
            }

            // File-system checks run only for a defined mode and only for that mode's own section,
            // so a missing section costs no I/O.
            if (request.TaskMode is object && Enum.IsDefined(typeof(TaskModeDto), request.TaskMode.Value))
            {
                switch (request.TaskMode.Value)
                {
                    case TaskModeDto.Morph:
                        if (morphMode is object)
                        {
                            await ValidateMorphProjectPathAsync(morphMode.ProjectFile);
                        }
                        break;
                    case TaskModeDto.Python:
                        if (pythonMode is object)
                        {
                            // A missing ExecutionSettings is replaced by a fresh DTO, so its
                            // default enum values decide whether a virtual environment or a
                            // working directory is required.
                            var executionSettings = pythonMode.ExecutionSettings ?? new PythonExecutionSettingsDto();
                            var virtualEnvRequired = executionSettings.EnvironmentType == PythonEnvironmentTypeDto.Venv;
                            var workingDirectoryRequired = executionSettings.WorkingDirectoryMode == PythonWorkingDirectoryModeDto.ExplicitPath;
                            await ValidatePythonPathsAsync(
                                pythonMode.ScriptFile,
                                virtualEnvRequired,
                                executionSettings.VirtualEnvPath,
                                workingDirectoryRequired,
                                executionSettings.WorkingDirectory);
                        }
                        break;
                    default:
                        // Reached only for a defined TaskModeDto value other than Morph and
                        // Python.
                        throw new NotSupportedException($"Unsupported task mode: {request.TaskMode.Value}");
                }
            }

            // Shared settings are always checked, even when earlier checks failed.
            TaskSharedSettingsValidation.Validate(
                request.DiagnosticLogConfiguration,
                request.RetryOnFailure,
                request.RunTimeLimit,
                request.SimultaneousRuns,
                request.Group,
                dict);
        }

        private async Task ResolveOwnerAsync(TaskConfigurationUpdateRequestDto request, FSharpOption<OwnerRef> currentOwner, CancellationToken cancellationToken)
        {
            ResolvedOwner = await OwnerAssignmentValidation.ResolveAsync(
                _ownerResolutionService, _ownerPresentationService, _initiatorContext, currentOwner, request, dict, cancellationToken);
        }

        private async Task ValidateMorphProjectPathAsync(string projectFile)
        {
            // A null path goes to RequireFileAsync as the empty string.
            projectFile = projectFile ?? string.Empty;
            await RequireFileAsync(MorphProjectFileField, projectFile, dict, fileInfo =>
            {
                ProjectLastModifiedTimestamp = FSharpOption<DateTime>.Some(fileInfo.LastWriteTimeUtc);
                return null;
            });

            // The extension check runs only when the file check left no message on the key, so it
            // never hides that message. The comparison ignores case, so a name ending in .MORPH
            // passes.
            if (!dict.ContainsKey(MorphProjectFileField) &&
                !string.Equals(Path.GetExtension(projectFile), ".morph", StringComparison.OrdinalIgnoreCase))
            {
                dict[MorphProjectFileField] = "A Morph project (*.morph) is required";
            }
        }

        private async Task ValidatePythonPathsAsync(
            string scriptFile,
            bool requiresVenv,
            string virtualEnvPath,
            bool requiresWorkingDir,
            string workingDirectory)
        {
            // Same order as the Morph check: the file comes first, then the .py extension with
            // case ignored.
            scriptFile = scriptFile ?? string.Empty;
            await RequireFileAsync(PythonScriptFileField, scriptFile, dict, fileInfo =>
            {
                ProjectLastModifiedTimestamp = FSharpOption<DateTime>.Some(fileInfo.LastWriteTimeUtc);
                return null;
            });

            if (!dict.ContainsKey(PythonScriptFileField) &&
                !string.Equals(Path.GetExtension(scriptFile), ".py", StringComparison.OrdinalIgnoreCase))
            {
                dict[PythonScriptFileField] = "A Python script (*.py) is required";
            }

            // A virtual environment directory is checked only for the Venv environment type, and a
            // working directory only for the ExplicitPath mode.
            if (requiresVenv)
            {
                await RequireDirectoryAsync(PythonVirtualEnvField, virtualEnvPath ?? string.Empty, dict);
            }

            if (requiresWorkingDir)
            {
                await RequireDirectoryAsync(PythonWorkingDirField, workingDirectory ?? string.Empty, dict);
            }
        }

        /// <summary>
        /// Enum.IsDefined catches raw numeric values outside each enum. A null parameter is skipped
        /// here and reported by ValidatePythonParameters.
        /// </summary>
        private void ValidatePythonEnums(PythonModeConfigDto config)
        {
            var execution = config.ExecutionSettings;
            if (execution is object)
            {
                if (!Enum.IsDefined(typeof(PythonEnvironmentTypeDto), execution.EnvironmentType))
                {
                    dict[PythonEnvironmentTypeField] = "Unknown value";
                }

                if (!Enum.IsDefined(typeof(PythonWorkingDirectoryModeDto), execution.WorkingDirectoryMode))
                {
                    dict[PythonWorkingDirectoryModeField] = "Unknown value";
                }
            }

            if (config.Parameters is object)
            {
                for (var i = 0; i < config.Parameters.Count; i++)
                {
                    var param = config.Parameters[i];
                    if (param is object && !Enum.IsDefined(typeof(PythonParameterTypeDto), param.Type))
                    {
                        // For example, an unknown Type on the second parameter is keyed
                        // modeConfigurations.python.parameters.$1.type.
                        dict[FieldPath.Item(PythonParametersField, i, "Type")] = "Unknown value";
                    }
                }
            }
        }

        private void ValidatePythonParameters(List<PythonParameterDto> parameters)
        {
            if (parameters is null)
            {
                return;
            }

            // Names are compared case-sensitively, so Rate and rate do not clash.
            var names = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i < parameters.Count; i++)
            {
                var param = parameters[i];
                // A null element gets an error on the item key itself and no further checks.
                if (param is null)
                {
                    dict[FieldPath.Item(PythonParametersField, i)] = requiredFieldError;
                    continue;
                }

                var nameField = FieldPath.Item(PythonParametersField, i, "Name");
                // Only the first failing name rule is recorded. A name joins the duplicate set
                // only after passing the earlier rules, so with two parameters named x, the second
                // one, at index 1, gets Already used.
                if (string.IsNullOrWhiteSpace(param.Name))
                {
                    dict[nameField] = requiredFieldError;
                }
                else if (param.Name.Contains("{") || param.Name.Contains("}"))
                {
                    dict[nameField] = "Special characters { and } are disallowed";
                }
                else if (!ValidationUtil.IsValidParameterName(param.Name))
                {
                    dict[nameField] = $"Must be at most {100} characters and contain no control characters";
                }
                else if (!names.Add(param.Name))
                {
                    dict[nameField] = "Already used";
                }

                // The date check is independent of the name checks and runs even when the name
                // failed.
                if (param.Type == PythonParameterTypeDto.Date &&
                    !DateTime.TryParseExact(param.Value ?? string.Empty, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    dict[FieldPath.Item(PythonParametersField, i, "Value")] = "Must be a date in yyyy-MM-dd format";
                }
            }
        }
    }
}
