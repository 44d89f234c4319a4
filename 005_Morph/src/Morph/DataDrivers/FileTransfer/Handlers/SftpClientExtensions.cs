using Renci.SshNet;

namespace Morph.DataDrivers.FileTransfer.Handlers;

/// <summary>
/// Symbolic-link aware calls on an SFTP client: a link is removed as an entry of its own, never
/// followed to the file or folder it points to.
/// </summary>
public static class SftpClientExtensions
{
    /// <summary>Whether the remote path itself is a symbolic link (its attributes are read without following it).</summary>
    public static bool IsSymbolicLink(this SftpClient client, string path) => client.GetAttributes(path).IsSymbolicLink;

    /// <summary>Removes a remote file or a symbolic link (the link only, not its target).</summary>
    public static void DeleteFileOrSymlink(this SftpClient client, string path) => client.DeleteFile(path);
}
