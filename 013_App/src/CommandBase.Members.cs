using System.Linq;
using Morph.CSContracts.CommandParameters;
using Morph.Scheduler;

internal abstract partial class CommandBase
{
    private TasksRepository<ScheduledJob> _repository;

    public string Command
    {
        get => _command;
        set => _command = value;
    }

    public string Project
    {
        get => _project;
        set => _project = value;
    }

    public CommandParameterCollection Parameters => _parameters;

    // The command editor keeps the job a command runs under its two attributes: the job's id in Command and the job's
    // name in Project (JobEditorDialog stores the picked job's DisplayName, and a job no longer in the repository
    // comes back as a project job with that name as its path; the launcher window finds the job by it, JobName).
    public string GetTaskId() => Command;

    public void SetTaskId(string id) => Command = id;

    public string GetTaskName() => Project;

    public void SetTaskName(string name) => Project = name;

    public string JobName => Project;

    public CommandParameterCollection GetParameters() => _parameters;

    public void SetParameters(CommandParameterCollection parameters) => _parameters = parameters;

    /// <summary>
    /// True when one of the command's parameters takes its value from the named field (the run tab offers the
    /// command on the cells of that field), as a catalog command UsesColumn tells it.
    /// </summary>
    public bool Matches(string fieldName) => _parameters.Any(parameter => parameter.UsesColumn(fieldName));

    /// <summary>
    /// The repository whose job this command runs (JobEditorDialog sets it when a job is picked).
    /// </summary>
    public void SetRepository(TasksRepository<ScheduledJob> repository) => _repository = repository;

    /// <summary>
    /// Puts the command in the repository its job is scheduled in: a command read from a job file holds only
    /// the job it names, not the repository (ElementCollection.ScheduleAll does this for each command of a job).
    /// </summary>
    public void Schedule(TasksRepository<ScheduledJob> repository) => SetRepository(repository);
}
