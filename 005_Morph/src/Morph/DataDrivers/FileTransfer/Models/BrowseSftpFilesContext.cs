namespace Morph.DataDrivers.FileTransfer.Models
{
    /// <summary>
    /// What an SFTP browse call lists: the remote folder path.
    /// </summary>
    public sealed class BrowseSftpFilesContext
    {
        public BrowseSftpFilesContext(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
