using System;

namespace Morph.DataDrivers.GoogleApi.Drive
{
    /// <summary>
    /// A file could not be identified due to more than one matching file.
    /// </summary>
    public partial class AmbiguousFile : Exception
    {
        /// <summary>
        /// Thrown when a path resolves to several files. The message names the full path so the
        /// user can see which path was ambiguous.
        /// </summary>
        public AmbiguousFile(string fullPath) : base($"The path {fullPath} identified more than one file")
        {
        }
    }

    /// <summary>
    /// A folder could not be identified due to more than one matching folder.
    /// </summary>
    public class AmbiguousFolder : Exception
    {
        /// <summary>
        /// Thrown when a path resolves to several folders, with the full path named in the message.
        /// </summary>
        public AmbiguousFolder(string fullPath) : base($"The path {fullPath} identified more than one folder")
        {
        }
    }

    /// <summary>
    /// A folder or file could not be identified due to more than one matching result.
    /// </summary>
    public class AmbiguousFolderOrFile : Exception
    {
        /// <summary>
        /// Used when the matches could be files or folders, so the message only says "item".
        /// </summary>
        public AmbiguousFolderOrFile(string fullPath) : base($"The path {fullPath} identified more than one item")
        {
        }
    }
    
    /// <summary>
    /// A file could not be identified due to a parent folder identified more than once.
    /// </summary>
    public class AmbiguousParentFolder : Exception
    {
        /// <summary>
        /// Thrown when an intermediate folder in the path matches more than once, so the file
        /// itself cannot be located.
        /// </summary>
        public AmbiguousParentFolder(string fullPath) : base(
            $"The path {fullPath} identified more than one parent folder")
        {
        }
    }
}
