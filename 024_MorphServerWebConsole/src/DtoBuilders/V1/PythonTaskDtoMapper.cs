/*
 * Maps task modes, Python execution settings and task parameters between the internal models and
 * the web API DTOs, in both directions. Incoming DTOs are filled in on the way: null strings
 * become empty, missing execution settings fall back to a new default DTO, and a missing Multiline
 * flag becomes false. Outgoing mapping is strict: any task mode, enum value or parameter type
 * without a DTO counterpart throws rather than being dropped. BuildModeConfigurations takes one
 * snapshot of a job and returns both its Morph project and Python configurations together.
 */
using System.Linq;
using Morph.CSContracts;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.Parameters;
using Morph.Server.Dto.V1.Tasks.Python;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class PythonTaskDtoMapper
    {
        public static TaskModeDto ToDto(ServerTaskMode mode)
        {
            // Only MorphProject and Python have DTO values; any other mode throws
            // NotSupportedException, whereas ToInternal throws ArgumentOutOfRangeException for
            // unknown DTO values.
            return mode.IsMorphProject
                       ? TaskModeDto.MorphProject
                       : mode.IsPython
                           ? TaskModeDto.Python
                           : throw new System.NotSupportedException($"Unsupported task mode: {mode}");
        }

        public static ServerTaskMode ToInternal(TaskModeDto mode) =>
            mode switch
            {
                TaskModeDto.MorphProject => ServerTaskMode.MorphProject,
                TaskModeDto.Python => ServerTaskMode.Python,
                _ => throw new System.ArgumentOutOfRangeException(nameof(mode), mode, "Unknown task mode")
            };

        public static TaskModeConfigurationsDto BuildModeConfigurations(ServerJob job)
        {
            // Both configurations come from one snapshot and both are returned, whatever mode the
            // job currently uses.
            var (morphProjectConfig, pythonConfig) = job.SnapshotConfigs();

            // Morph project parameters keep only name and value, while Python parameters go
            // through ToParameterDto and keep type, display name and note. That call throws for
            // types it cannot represent, which fails the whole result.
            return new TaskModeConfigurationsDto
            {
                MorphProject = new MorphProjectModeConfigDto
                {
                    ProjectFile = morphProjectConfig.ProjectPath,
                    Parameters = morphProjectConfig.Parameters
                                                   .Select(p => new SerializedParameterDto { Name = p.Name, Value = p.Value })
                                                   .ToList(),
                    PromptParameters = morphProjectConfig.PromptParameters
                },
                Python = new PythonModeConfigDto
                {
                    ScriptFile = pythonConfig.Settings.ScriptPath,
                    ExecutionSettings = ToDto(pythonConfig.Settings),
                    Parameters = pythonConfig.Parameters.Select(ToParameterDto).ToList(),
                    PromptParameters = pythonConfig.PromptParameters
                }
            };
        }

        public static PythonExecutionSettingsDto ToDto(PythonExecutionSettings s) =>
            new PythonExecutionSettingsDto
            {
                EnvironmentType = ToDto(s.EnvironmentType),
                VirtualEnvPath = s.VirtualEnvPath,
                WorkingDirectoryMode = ToDto(s.WorkingDirectoryMode),
                WorkingDirectory = s.WorkingDirectory,
                Arguments = s.Arguments,
                ConvertStdoutIntoStatusMessages = s.ConvertStdoutIntoStatusMessages
            };

        public static PythonExecutionSettings ToSettings(PythonModeConfigDto config)
        {
            if (config == null)
                throw new System.ArgumentNullException(nameof(config));

            // A missing settings block becomes a new DTO, so the enum fields take that DTO's
            // default values instead of failing on null.
            var executionSettings = config.ExecutionSettings ?? new PythonExecutionSettingsDto();
            return new PythonExecutionSettings(
                config.ScriptFile ?? string.Empty,
                ToInternal(executionSettings.EnvironmentType),
                executionSettings.VirtualEnvPath ?? string.Empty,
                ToInternal(executionSettings.WorkingDirectoryMode),
                executionSettings.WorkingDirectory ?? string.Empty,
                executionSettings.Arguments ?? string.Empty,
                executionSettings.ConvertStdoutIntoStatusMessages);
        }

        /// <summary>
        /// A null sequence yields an empty array; a null element inside it still throws in
        /// ToMorphParameter.
        /// </summary>
        public static MorphParameter[] ToMorphParameters(System.Collections.Generic.IEnumerable<PythonParameterDto> parameters) =>
            (parameters ?? Enumerable.Empty<PythonParameterDto>()).Select(ToMorphParameter).ToArray();

        public static MorphParameter ToMorphParameter(PythonParameterDto dto)
        {
            // A null element throws here rather than being skipped.
            if (dto == null) throw new System.ArgumentNullException(nameof(dto));

            var name = dto.Name ?? string.Empty;
            var displayName = dto.DisplayName ?? string.Empty;
            var note = dto.Note ?? string.Empty;
            var value = dto.Value ?? string.Empty;

            // Multiline is read only for Text and ignored for the other types. For example, Type
            // Date with Multiline true yields a MorphParameterDate, and mapping it back gives a
            // DTO with Multiline not set.
            return dto.Type switch
            {
                PythonParameterTypeDto.Text => new MorphParameterText(name, displayName, note, value, dto.Multiline ?? false),
                PythonParameterTypeDto.FilePath => new MorphParameterFilePath(name, displayName, note, value),
                PythonParameterTypeDto.FolderPath => new MorphParameterFolderPath(name, displayName, note, value),
                PythonParameterTypeDto.Date => new MorphParameterDate(name, displayName, note, value),
                _ => throw new System.ArgumentOutOfRangeException(nameof(dto.Type), dto.Type, "Unknown python parameter type"),
            };
        }

        public static PythonParameterDto ToParameterDto(MorphParameter parameter)
        {
            switch (parameter)
            {
                case MorphParameterText textParameter:
                    return new PythonParameterDto
                    {
                        Name = textParameter.Name,
                        DisplayName = textParameter.DisplayName,
                        Note = textParameter.Note,
                        Type = PythonParameterTypeDto.Text,
                        Value = textParameter.StringValue,
                        Multiline = textParameter.MultiLine,
                    };
                case MorphParameterFilePath filePathParameter:
                    return new PythonParameterDto
                    {
                        Name = filePathParameter.Name,
                        DisplayName = filePathParameter.DisplayName,
                        Note = filePathParameter.Note,
                        Type = PythonParameterTypeDto.FilePath,
                        Value = filePathParameter.StringValue,
                    };
                case MorphParameterFolderPath folderPathParameter:
                    return new PythonParameterDto
                    {
                        Name = folderPathParameter.Name,
                        DisplayName = folderPathParameter.DisplayName,
                        Note = folderPathParameter.Note,
                        Type = PythonParameterTypeDto.FolderPath,
                        Value = folderPathParameter.StringValue,
                    };
                case MorphParameterDate dateParameter:
                    return new PythonParameterDto
                    {
                        Name = dateParameter.Name,
                        DisplayName = dateParameter.DisplayName,
                        Note = dateParameter.Note,
                        Type = PythonParameterTypeDto.Date,
                        Value = dateParameter.StringValue,
                    };
                // Matched before the default branch, so a parameter of an unsupported type gets a
                // message about this server version rather than about Python tasks.
                case MorphParameterUnsupported unsupportedParameter:
                    throw new TaskConfigurationNotRepresentableException(
                        $"Task parameter '{unsupportedParameter.Name}' has a type that is not supported by this server version.");
                // Also reached for a null parameter, since type patterns never match null; the ?.
                // then leaves the name in the message empty.
                default:
                    throw new TaskConfigurationNotRepresentableException(
                        $"Task parameter '{parameter?.Name}' has a type that is not supported for Python tasks.");
            }
        }

        /// <summary>
        /// Each enum converter below accepts exactly two values and throws
        /// ArgumentOutOfRangeException for any other, including integers cast to the enum.
        /// </summary>
        static PythonEnvironmentTypeDto ToDto(PythonEnvironmentType envType) =>
            envType switch
            {
                PythonEnvironmentType.System => PythonEnvironmentTypeDto.System,
                PythonEnvironmentType.VirtualEnv => PythonEnvironmentTypeDto.VirtualEnv,
                _ => throw new System.ArgumentOutOfRangeException(nameof(envType), envType, "Unknown environment type")
            };

        static PythonEnvironmentType ToInternal(PythonEnvironmentTypeDto envType) =>
            envType switch
            {
                PythonEnvironmentTypeDto.System => PythonEnvironmentType.System,
                PythonEnvironmentTypeDto.VirtualEnv => PythonEnvironmentType.VirtualEnv,
                _ => throw new System.ArgumentOutOfRangeException(nameof(envType), envType, "Unknown environment type")
            };

        /// <summary>
        /// Any CallPythonWorkingDirectoryMode other than these two throws, with a message saying it
        /// is not supported for Python tasks.
        /// </summary>
        static PythonWorkingDirectoryModeDto ToDto(CallPythonWorkingDirectoryMode mode) =>
            mode switch
            {
                CallPythonWorkingDirectoryMode.UseScriptFolder => PythonWorkingDirectoryModeDto.UseScriptFolder,
                CallPythonWorkingDirectoryMode.UseCustomDirectory => PythonWorkingDirectoryModeDto.UseCustomDirectory,
                _ => throw new System.ArgumentOutOfRangeException(nameof(mode), mode, "Working directory mode is not supported for Python tasks")
            };

        static CallPythonWorkingDirectoryMode ToInternal(PythonWorkingDirectoryModeDto mode) =>
            mode switch
            {
                PythonWorkingDirectoryModeDto.UseScriptFolder => CallPythonWorkingDirectoryMode.UseScriptFolder,
                PythonWorkingDirectoryModeDto.UseCustomDirectory => CallPythonWorkingDirectoryMode.UseCustomDirectory,
                _ => throw new System.ArgumentOutOfRangeException(nameof(mode), mode, "Unknown working directory mode")
            };
    }
}
