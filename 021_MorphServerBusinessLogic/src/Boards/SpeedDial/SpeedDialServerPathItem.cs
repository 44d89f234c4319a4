namespace Morph.Server.BusinessLogic.Boards.SpeedDial;

/// <summary>
/// A quick-launch item that opens a server path. It is complete only once ServerPath is non-empty.
/// </summary>
public class SpeedDialServerPathItem : BoardSectionItem, ICanBeIncomplete
{
    public string ServerPath { get; set; } = string.Empty;

    /// <summary>
    /// Indicates the type of file this is, so we know how to configure the workbench with the path
    /// when clicked.
    /// </summary>
    public SpeedDialServerPathType PathType { get; set; } = SpeedDialServerPathType.ServerFile;

    public bool IsIncomplete
    {
        // Only null or empty counts as incomplete; a whitespace-only path passes.
        get { return string.IsNullOrEmpty(ServerPath); }
    }
}
