namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// Folder beside the program that holds the preview videos the workspace's quick tutorial shows.
        /// </summary>
        public const string VIDEOS_FOLDER_NAME = "Videos";
    }
}
