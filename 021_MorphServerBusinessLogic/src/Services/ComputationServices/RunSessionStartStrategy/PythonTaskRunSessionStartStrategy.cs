/*
 * Runs a Python script as a computation: ComposeProject wraps the script settings in a one-table
 * project, and ExecuteAsync saves that project on the computing agent as a virtual project and
 * starts a run session against it. The settings and the parameter copy taken by the constructor
 * feed every ExecuteAsync call, so one instance can start repeated sessions with the same script.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;

public class PythonTaskRunSessionStartStrategy : IRunSessionStartStrategy
{
    private readonly PythonExecutionSettings _settings;
    private readonly MorphParameter[] _parameters;

    public PythonTaskRunSessionStartStrategy(PythonExecutionSettings settings, MorphParameter[] parameters)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        // A null parameter array becomes an empty one. Otherwise a shallow copy is kept, so later
        // changes to the caller's array do not change the composed project.
        _parameters = parameters is not null ? (MorphParameter[]) parameters.Clone() : [];
    }

    public async Task<RunSessionStartResponse> ExecuteAsync(IComputingAgent computingAgent, Computation computation, Engine.UploadRunSessionContext uploadRunSessionContext)
    {
        var project = ComposeProject(_settings, _parameters, computation.DisplayName);

        // The project must be saved before the request is built, because the request points at it
        // by the virtual project id the agent returns. The run-time parameter values come from the
        // computation, while the parameters declared on the project come from the constructor.
        var syntheticCommand = new RunSessionStartRequest(
            settings: new ProjectReference.VirtualProjectId(await computingAgent.MorphProjectServices.SaveVirtualProject(project)),
            parameters: computation.Parameters,
            uploadRunSessionContext: Engine.UploadRunSessionContext.Empty,
            sessionOptions: computation.RunSessionOptions,
            computationV2Token: computation.ComputationId);

        var runSessionResponse = await computingAgent.RunSessionsClient.Start(syntheticCommand);

        return runSessionResponse;
    }

    internal static Project ComposeProject(PythonExecutionSettings settings, MorphParameter[] parameters, string tableName)
    {
        var project = new Project();
        // A null, empty or whitespace display name falls back to the table name Result.
        var resultTable = new Table(string.IsNullOrWhiteSpace(tableName) ? "Result" : tableName);

        var task = new CallPythonAction()
        {
            ScriptPath = new TypifiedPath(settings.ScriptPath ?? string.Empty, false),
            PassInputDatasetToScript = false,
            Mode = CallPythonMode.Script,
            HasSideEffects = true,
            PythonEnvironmentType = settings.EnvironmentType,
            VirtualEnvPath = new TypifiedPath(settings.VirtualEnvPath ?? string.Empty, true),
            WorkingDirectoryMode = settings.WorkingDirectoryMode,
            WorkingDirectory = new TypifiedPath(settings.WorkingDirectory ?? string.Empty, true),
            Arguments = new TypifiedText(settings.Arguments ?? string.Empty, TypifiedTextType.Textual),
            ConvertStdoutIntoStatusMessages = settings.ConvertStdoutIntoStatusMessages,
        };

        resultTable.Actions.Add(task);
        project.StartModule.Groups[0].Tables.Add(resultTable);

        project.StartModule.Parameters = MorphParameterConverter.ToParameterCollection(parameters);
        project.StartModule.ResultTable = null;

        return project;
    }
}
