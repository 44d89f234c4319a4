/*
 * A board section that lists tasks from a source chosen by an enum, with a group name that starts
 * as an empty string.
 */
namespace Morph.CSContracts.Boards.Tasks;

public class TasksSection : BoardSection
{
    /// <summary>
    /// Not set by the constructor, so Source starts at the enum's zero value.
    /// </summary>
    private Morph.CSContracts.Boards.TasksSectionSource _source;

    private string _groupName;

    public TasksSection()
    {
        _groupName = String.Empty;
    }

    public Morph.CSContracts.Boards.TasksSectionSource Source
    {
        get
        {
            return _source;
        }
        set
        {
            _source = value;
        }
    }

    public string GroupName
    {
        get
        {
            return _groupName;
        }
        set
        {
            _groupName = value;
        }
    }
}
