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
