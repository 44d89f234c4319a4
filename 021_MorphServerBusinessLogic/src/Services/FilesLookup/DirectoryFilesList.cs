/*
 * Groups the matched files of a single folder with that folder's display name, its path relative
 * to the base folder, its last write time and its hidden flag. FilesLookupUtility creates one per
 * folder when it finds a match in that folder, and adds the files in name order.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Services.FilesLookup;

public class DirectoryFilesList
{
    private readonly List<FoundFileEntity> _files = new List<FoundFileEntity>();
    public string FolderName { get; }
    public string FolderRelativePath { get; }
    public DateTime LastModifiedUtc { get; }
    public bool IsHidden { get; }
    
    #region Constructors

    public DirectoryFilesList(string folderName, string folderRelativePath, DateTime lastModifiedUtc, bool isHidden)
    {
        // Name and path are required; last write time and hidden flag are stored as given.
        FolderName = folderName ?? throw new ArgumentNullException(nameof(folderName));
        FolderRelativePath = folderRelativePath ?? throw new ArgumentNullException(nameof(folderRelativePath));
        LastModifiedUtc = lastModifiedUtc;
        IsHidden = isHidden;
    }

    #endregion

    #region Public members

    public void AddFile(FoundFileEntity foundFileEntity)
    {
        _files.Add(foundFileEntity);
    }

    public void AddMany(IEnumerable<FoundFileEntity> foundFileEntity)
    {
        _files.AddRange(foundFileEntity);
    }

    public FoundFileEntity[] GetFiles()
    {
        // Returns a new array on each call, so callers can't change the stored list through it.
        return _files.ToArray();
    }

    #endregion
}
