using Morph.CSContracts.CommandParameters;

internal abstract partial class CommandBase
{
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
}
