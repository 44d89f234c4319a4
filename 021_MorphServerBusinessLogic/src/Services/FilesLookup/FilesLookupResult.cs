/*
 * One page of lookup output: the folders holding matches inside the requested range, and whether
 * any match came after that range.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.FilesLookup;

public class FilesLookupResult
{
    public DirectoryFilesList[] Values { get; }
    public bool HasMore { get; }
    
    public FilesLookupResult(DirectoryFilesList[] list, bool hasMore)
    {
        Values = list ?? throw new ArgumentNullException(nameof(list));
        HasMore = hasMore;
    }
}
