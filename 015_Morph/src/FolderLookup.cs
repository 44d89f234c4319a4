using Microsoft.FSharp.Core;
using Morph.CSContracts;

/// <summary>
/// Turns an optional mail folder into a result, failing when the folder was not found.
/// </summary>
internal static partial class FolderLookup
{
    /// <summary>
    /// In F#, None is a null option reference, so a missing folder is detected by the null check.
    /// </summary>
    internal static Ply.Ply<TFolder> RequireFolder<TFolder>(string folderName, FSharpOption<TFolder> folder)
    {
        if (folder == null)
        {
            // Fails with the requested name so the caller can report which folder is missing.
            throw new MailFolderNotFoundException(folderName);
        }
        return new Ply.Ply<TFolder>(folder.Value);
    }

    internal static Ply.Ply<TFolder> RequireFolderCopy<TFolder>(string folderName, FSharpOption<TFolder> folder)
    {
        if (folder == null)
        {
            throw new MailFolderNotFoundException(folderName);
        }
        return new Ply.Ply<TFolder>(folder.Value);
    }
}
