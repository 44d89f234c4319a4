/*
 * Reports a file system failure for a path. The localized message is chosen by ErrorType, and the
 * base constructor receives an empty message.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;

namespace Morph.CSContracts.Errors;

public class FileSystemError : Error
{
    #region Fields

    private string path = string.Empty;
    private FileSystemErrorType type;

    #endregion Fields

    #region Properties

    public string Path
    {
        get => path;
        set => path = value;
    }

    #endregion Properties

    #region Constructor

    public FileSystemError(string path, FileSystemErrorType errorType, Location location)
        : base(string.Empty, location)
    {
        Path = path;
        ErrorType = errorType;
    }

    public FileSystemErrorType ErrorType
    {
        get => type;
        set => type = value;
    }

    #endregion Constructor

    #region Properties

    public override string Message
    {
        get
        {
            switch (ErrorType)
            {
                case FileSystemErrorType.FileNotFound:
                    return String.Format(
                        Localize(nameof(Resources.FileNotFound)),
                        Path);

                case FileSystemErrorType.FileCorrupt:
                    return String.Format(
                        Localize(nameof(Resources.CorruptFile)),
                        Path);

                // Any type other than FileNotFound or FileCorrupt gets the generic file system
                // message with the path.
                default:
                    return String.Format(
                        Localize(nameof(Resources.FileSystemError)),
                        Path);
            }
        }
    }

    #endregion Properties
}
