/// <summary>
/// The state an action is shown in while a project runs: the run controller reports Running, Completed and Failed to
/// the run progress window; the action icon also shows None, Highlighted and Enabled.
/// </summary>
internal enum ActionStatus
{
    None,
    Highlighted,
    Enabled,
    Running,
    Completed,
    Failed
}
