namespace Morph.CSContracts.Util
{
    public static partial class Constant
    {
        /// <summary>
        /// Element and attribute names of the file transfer (SFTP, SCP) commands' settings, each the name of the
        /// setting it holds.
        /// </summary>
        public static class Xml
        {
            public const string Columns = "Columns";
            public const string FileExistsOption = "FileExistsOption";
            public const string FileNotFoundOption = "FileNotFoundOption";
            public const string FolderExistsOption = "FolderExistsOption";
            public const string FolderNotFoundOption = "FolderNotFoundOption";
            public const string LocalFile = "LocalFile";
            public const string RemoteFolder = "RemoteFolder";
            public const string Source = "Source";
            public const string Target = "Target";
        }
    }
}
