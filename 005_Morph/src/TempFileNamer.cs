using System;
using System.IO;

/// <summary>
/// Builds chunk file paths next to a given file name inside a target folder.
/// </summary>
internal sealed class TempFileNamer
{
    private string fName;
    private string ext;
    private string folder;

    public TempFileNamer(string path, string folder)
    {
        fName = Path.GetFileNameWithoutExtension(path);
        ext = Path.GetExtension(path);
        this.folder = folder;
    }

    public string BuildPath(string chunkId)
    {
        string filename = Path.Combine(folder, fName + "_" + chunkId + ext);
        // The length check covers the whole combined path, and any result of 260 characters or
        // more throws.
        if (filename.Length >= 260)
        {
            throw new Exception("The path " + chunkId + " is too long (260 characters limit). Please choose another folder for the export.");
        }
        return filename;
    }
}
