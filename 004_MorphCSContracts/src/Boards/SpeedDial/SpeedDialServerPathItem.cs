/*
 * A speed dial entry that points at a server path, with a path type and the incomplete flag and
 * configuration error text. The constructor starts the path as an empty string and the type as
 * ServerFile.
 */
namespace Morph.CSContracts.Boards.SpeedDial;

public class SpeedDialServerPathItem : BoardSectionItem, IBoardItemCanBeIncomplete
{
    private string _serverPath;

    private Morph.CSContracts.Boards.SpeedDialServerPathType _pathType;

    private bool _isIncomplete;

    private string? _configurationError;

    public SpeedDialServerPathItem()
    {
        _serverPath = String.Empty;
        // Setting ServerFile explicitly gives a new item a defined path kind before anything is
        // configured, instead of whatever the enum's zero value is.
        _pathType = Morph.CSContracts.Boards.SpeedDialServerPathType.ServerFile;
    }

    public string ServerPath
    {
        get
        {
            return _serverPath;
        }
        set
        {
            _serverPath = value;
        }
    }

    public Morph.CSContracts.Boards.SpeedDialServerPathType PathType
    {
        get
        {
            return _pathType;
        }
        set
        {
            _pathType = value;
        }
    }

    public bool IsIncomplete
    {
        get
        {
            return _isIncomplete;
        }
        set
        {
            _isIncomplete = value;
        }
    }

    public string? ConfigurationError
    {
        get
        {
            return _configurationError;
        }
        set
        {
            _configurationError = value;
        }
    }
}
