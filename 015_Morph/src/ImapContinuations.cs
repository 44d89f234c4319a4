/*
 * Wraps an IMAP client, folder provider and folder in an ImapFolderSource and returns it as an
 * already completed Ply.
 */
using MailKit;
using MailKit.Net.Imap;

internal static partial class ImapContinuations
{
    internal static Ply.Ply<ImapFolderSource> CreateImapPly(ImapClient client, ImapFolderProvider provider,
        ImapFolder folder, FolderAccess access)
    {
        return new Ply.Ply<ImapFolderSource>(new ImapFolderSource(client, provider, folder));
    }
}
