using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// A mail message asked for by its id was found, but in another folder than the one the operation works on:
    /// the typed error the e-mail message services put in a result; carries the display name of the folder the
    /// message was looked for in.
    /// </summary>
    [Serializable]
    public class WrongMailMessageFolderException : Exception
    {
        public WrongMailMessageFolderException(string folderName)
        {
            FolderName = folderName;
        }

        public string FolderName { get; }
    }
}
