namespace Morph.DataDrivers.FileManager.Adapters;

public partial class LocalFileAdapter
{
    // Message parts of the exceptions the local adapter throws; each is followed by the file or
    // folder name (and, where the call adds one, a postfix such as NOT_FOUND_POSTFIX).
    private const string LOCAL_FILE_NOT_FOUND = "Local file ";
    private const string DIRECTORY_NOT_FOUND = "Directory ";
    private const string NOT_FOUND_POSTFIX = " not found";
    private const string FAILED_DELETE = "Failed to delete ";
}
