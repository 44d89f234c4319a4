/*
 * Board section that points a file manager at a source, a folder path and connector and partition
 * names, and also holds an incomplete flag and error text. Every property is a plain get and set
 * with no validation, so any consistency between them must be kept by callers.
 */
using Morph.CSContracts.Boards;

namespace Morph.CSContracts.Boards.FileManager;

public class FileManagerSection : BoardSection, IBoardItemCanBeIncomplete
{
    private FileManagerSectionSource source;
    /// <summary>
    /// Only the folder path starts empty; connector, partition and error strings start null.
    /// </summary>
    private string folderPath = string.Empty;
    private string connectorName;
    private string partitionName;
    private bool isIncomplete;
    private string configurationError;



    public FileManagerSection()
    {
    }

    public FileManagerSectionSource Source
    {
        get => source;
        set => source = value;
    }

    public string FolderPath
    {
        get => folderPath;
        set => folderPath = value;
    }

    public string ConnectorName
    {
        get => connectorName;
        set => connectorName = value;
    }

    public string PartitionName
    {
        get => partitionName;
        set => partitionName = value;
    }

    public bool IsIncomplete
    {
        get => isIncomplete;
        set => isIncomplete = value;
    }

    public string ConfigurationError
    {
        get => configurationError;
        set => configurationError = value;
    }
}
