namespace Morph.Server.BusinessLogic.Boards.Tasks;

/// <summary>
/// Represents a custom queue section.
/// </summary>
public class TasksSection : BoardSection
{
    /// <summary>
    /// The kind of tasks to show.
    /// </summary>
    public TasksSectionSource Source { get; set; }

    /// <summary>
    /// The group to pull from (Group Inbox).
    /// </summary>
    public string GroupName { get; set; } = string.Empty;

    /// <summary>
    /// Whether to hide the number of workflows from OTHER groups.
    /// This is done because SOME users are grouped (restricted) and shouldn't see that
    /// there are really workflows from other groups.
    /// </summary>
    public bool HideOthersWorkflows { get; set; }
}
