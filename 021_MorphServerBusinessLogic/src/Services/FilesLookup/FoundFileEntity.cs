/*
 * Immutable description of one matched file: its name, its extension with the leading dot, its
 * Length, its last write time, its hidden flag, and Highlights as flat start and length pairs.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.FilesLookup;

public class FoundFileEntity
{
    public string FileName { get; }
    public string FileExt { get; }
    public long FileSize { get; }
    public DateTime LastModifiedUtc { get; }
    public bool IsHidden { get; }
    public int[] Highlights { get; }
    
    public FoundFileEntity(string fileName, string fileExt, long fileSize, DateTime lastModifiedUtc, int[] highlights, bool isHidden)
    {
        FileName = fileName;
        FileExt = fileExt;
        FileSize = fileSize;
        LastModifiedUtc = lastModifiedUtc;
        Highlights = highlights;
        IsHidden = isHidden;
    }
}
