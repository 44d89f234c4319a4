namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// Names of images the desktop's pickers show (Global.GetImageSource): each is its own name.
        /// </summary>
        public static class ImageKeys
        {
            /// <summary>The SFTP connection image of the SFTP list-folders editor's folder picker.</summary>
            public const string SftpConn = nameof(SftpConn);
        }
    }
}
