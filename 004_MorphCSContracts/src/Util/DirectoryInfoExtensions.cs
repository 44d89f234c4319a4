/*
 * Lists the files and subdirectories directly inside a directory, cutting each path at its first
 * null character and dropping entries named "." or "..". File names are matched against the
 * caller's pattern in managed code using Win32 wildcard rules, not by the operating system. Both
 * methods return lazy queries, so the directory is read only while the result is being iterated.
 */
using System.IO.Enumeration;

namespace Morph.CSContracts.Util;

public static class DirectoryInfoExtensions
{
    public static IEnumerable<FileInfo> EnumerateFilesSafe(
        this DirectoryInfo directory,
        string searchPattern =  "*")
    {
        // The method returns a query rather than yielding, so this check throws when the method is
        // called, not on first iteration.
        if (string.IsNullOrEmpty(searchPattern))
            throw new ArgumentException("Search pattern cannot be empty", nameof(searchPattern));
        
        // Convert to Win32 expression for proper wildcard matching
        // This handles trailing dots and other edge cases correctly
        var translatedPattern = FileSystemName.TranslateWin32Expression(searchPattern);
        // Every file is requested with "*", and the caller's pattern is applied to each name in
        // the filter below.
        return Directory.EnumerateFiles(directory.FullName, "*", SearchOption.TopDirectoryOnly)
            .Select(TruncateAtNull)
            .Where(path =>
            {
                var fileName = Path.GetFileName(path);
                
                // Extensive null checking and validation
                if (fileName == null)
                    return false;
                
                if (fileName.Contains('\0'))
                    return false;
                
                if (fileName == "." || fileName == "..")
                    return false;
                
                // Use .NET's built-in wildcard matching
                return FileSystemName.MatchesWin32Expression(translatedPattern, fileName);
            })
            .Select(path => new FileInfo(path));
    }
    
    public static IEnumerable<DirectoryInfo> EnumerateDirectoriesSafe(
        this DirectoryInfo directory)
    {
        return Directory.EnumerateDirectories(directory.FullName)
            .Select(TruncateAtNull)
            .Where(path =>
            {
                // Trailing separators are trimmed so GetFileName yields the last segment, e.g.
                // "/data/logs/" gives "logs" instead of an empty string.
                var dirName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                
                // Extensive null checking and validation
                if (dirName == null)
                    return false;
                
                if (dirName.Contains('\0'))
                    return false;
                
                if (IsCurrentOrParentDirectory(path))
                    return false;
                
                return true;
            })
            .Select(path => new DirectoryInfo(path));
    }

    // Cut the path at the first null character that might appear on some file systems
    private static string TruncateAtNull(string path)
    {
        int nullIndex = path.IndexOf('\0');
        // A path such as "abc\0def" becomes "abc"; a path with no null character comes back
        // unchanged.
        if (nullIndex >= 0)
        {
            return path.Substring(0, nullIndex);
        }
        return path;
    }

    private static bool IsCurrentOrParentDirectory(string path)
    {
        var dirName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return dirName == "." || dirName == "..";
    }
}
