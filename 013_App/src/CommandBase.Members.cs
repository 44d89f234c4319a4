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
    /// The repository whose job this command runs (JobEditorDialog sets it when a job is picked).
    /// </summary>
    public void SetRepository(TasksRepository<ScheduledJob> repository) => _repository = repository;

    /// <summary>
    /// Puts the command in the repository its job is scheduled in: a command read from a job file holds only
    /// the job it names, not the repository (ElementCollection.ScheduleAll does this for each command of a job).
    /// </summary>
    public void Schedule(TasksRepository<ScheduledJob> repository) => SetRepository(repository);
}
