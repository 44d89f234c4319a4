/*
 * Turns a file path into one relative to a base file's location, and returns the input unchanged
 * whenever that cannot be done.
 */
using System;
using System.IO;
using Morph.CSContracts.Util;

public static class PathRelativizer
{
    /// <summary>
    /// With path C:\a\b\c.txt and base C:\a\p.morph, MakeRelativeUri yields "b/c.txt", which is
    /// unescaped and becomes "b\c.txt". Equal paths, compared ignoring case, return just the file
    /// name.
    /// </summary>
    public static string ComputeRelativePath(string path, string basePath)
    {
        if (!StringUtil.AreStringsEqualCaseInsensitive(path, basePath))
        {
            Uri pathUri = new Uri(path);
            Uri baseUri = new Uri(basePath);
            path = Uri.UnescapeDataString(baseUri.MakeRelativeUri(pathUri).ToString());
            path = path.Replace('/', '\\');
        }
        else
        {
            path = Path.GetFileName(path);
        }

        return path;
    }

    /// <summary>
    /// Returns path unchanged if either argument is empty, either is UNC, path begins with the
    /// fixed prefix, or path does not start with the base's folder. A UriFormatException from
    /// ComputeRelativePath also yields the input.
    /// </summary>
    public static string TryGetRelativePath(string path, string basePath)
    {
        if (string.IsNullOrEmpty(path) ||
            string.IsNullOrEmpty(basePath) ||
            FileSystemUtil.PathIsUNC(path) ||
            FileSystemUtil.PathIsUNC(basePath) ||
            path.StartsWith("<unreadable>") ||
            !StringUtil.StringStartsWithCaseInsensitive(path, Path.GetDirectoryName(basePath)))
        {
            return path;
        }

        try
        {
            return ComputeRelativePath(path, basePath);
        }
        catch (UriFormatException)
        {
            return path;
        }
    }
}
