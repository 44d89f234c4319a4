/*
 * Immutable input to FilesLookupUtility.Lookup; each reference argument is required, and a null
 * one throws ArgumentNullException. LookupTerm is split on spaces into terms that must all match,
 * and an empty IncludedFileExtensions array turns the extension filter off.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.FilesLookup;

public class FilesLookupRequest
{
    public string BaseFolderPath { get; }
    public string LookupFolderPath { get; }
    public string LookupTerm { get; }
    public string[] IncludedFileExtensions { get; }
    public bool IncludeHidden { get; }

    public FilesLookupRequest(string baseFolderPath, string lookupFolderPath, string lookupTerm, string[] includedFileExtensions, bool includeHidden)
    {
        BaseFolderPath = baseFolderPath ?? throw new ArgumentNullException(nameof(baseFolderPath));
        LookupFolderPath = lookupFolderPath ?? throw new ArgumentNullException(nameof(lookupFolderPath));
        LookupTerm = lookupTerm ?? throw new ArgumentNullException(nameof(lookupTerm));
        IncludedFileExtensions = includedFileExtensions ?? throw new ArgumentNullException(nameof(includedFileExtensions));
        IncludeHidden = includeHidden;
    }
}
