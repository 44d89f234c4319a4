using System;

/// <summary>
/// Raised when a mail folder asked for by name is not among the provider's folders; carries the
/// requested name so the caller can report which folder is missing.
/// </summary>
[Serializable]
public class MailFolderNotFoundException : Exception
{
    public MailFolderNotFoundException(string folderName) : base(folderName)
    {
        this.FolderName = folderName;
    }

    public string FolderName { get; }
}
