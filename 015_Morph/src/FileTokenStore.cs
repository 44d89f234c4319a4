/*
 * Keeps a single token as the whole text of one file, creating the directory when writing; any
 * exception becomes false on write or None on read instead of propagating.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;

[Serializable]
internal sealed class FileTokenStore : ITokenStore
{
    internal string DirectoryPath;
    internal string FilePath;

    internal FileTokenStore(string directoryPath, string filePath)
    {
        DirectoryPath = directoryPath;
        FilePath = filePath;
    }

    bool ITokenStore.WriteToken(string token)
    {
        try
        {
            EnsureDirectory();
            // Replaces any token already stored in the file.
            File.WriteAllText(FilePath, token);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    FSharpOption<string> ITokenStore.ReadToken()
    {
        try
        {
            return FSharpOption<string>.Some(File.ReadAllText(FilePath));
        }
        catch (Exception)
        {
            // A null FSharpOption is None, so a missing or unreadable file reads as no token.
            return null;
        }
    }

    internal void EnsureDirectory()
    {
        if (!Directory.Exists(DirectoryPath))
        {
            Directory.CreateDirectory(DirectoryPath);
        }
    }
}
