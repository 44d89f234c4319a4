/// <summary>
/// Owns a temporary directory and a sharedStrings subdirectory inside it, and removes the base
/// directory when disposed. Create is the only way to obtain one. It makes both directories before
/// calling the private constructor. If construction throws, it deletes the base directory through
/// SheetHelper.DeleteDirectoryQuietly and rethrows. GetWorkPath returns the subdirectory path,
/// which lies under GetBasePath. Delete and Dispose both act on the base path only.
/// </summary>
internal sealed class ScratchFolder : System.IDisposable
{
    private readonly string basePath;
    private readonly string workPath;

    private ScratchFolder(string directoryPath, string sharedStringsDirectoryPath)
    {
        if (directoryPath == null) throw new System.ArgumentNullException("directoryPath");
        if (sharedStringsDirectoryPath == null) throw new System.ArgumentNullException("sharedStringsDirectoryPath");

        basePath = directoryPath;
        workPath = sharedStringsDirectoryPath;
    }


    public string GetBasePath()
    { return basePath; }

    public string GetWorkPath()
    { return workPath; }

    public static ScratchFolder Create()
    {
        string directoryPath = SheetHelper.CreateTempDirectory();
        string sharedStringsDirectoryPath = System.IO.Path.Combine(directoryPath, "sharedStrings");
        System.IO.Directory.CreateDirectory(sharedStringsDirectoryPath);

        try
        {
            return new ScratchFolder(directoryPath, sharedStringsDirectoryPath);
        }
        catch (System.Exception)
        {
            SheetHelper.DeleteDirectoryQuietly(directoryPath);
            throw;
        }
    }

    public void Delete()
    { SheetHelper.DeleteDirectoryQuietly(GetBasePath()); }

    public void Dispose()
    { Delete(); }
}
