namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// File name rules of the server's file operations: names for temporary files and checks of
    /// names that users give.
    /// </summary>
    public interface IFileUtils
    {
        /// <summary>A new unique name for a temporary file, one that IsTemporaryFile recognizes.</summary>
        string GenerateTempFileName();

        bool IsTemporaryFile(string fileName);

        bool IsValidFileName(string fileName);
    }
}
