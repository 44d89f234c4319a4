// The state of an opened IMAP folder source (src/ImapFolderSource.cs): the connected client, the
// folder lookups over it, and the opened folder the message services work on. ImapContinuations
// builds it once the folder is open.
using MailKit.Net.Imap;

internal sealed partial class ImapFolderSource
{
    internal readonly ImapClient client;
    internal readonly ImapFolderProvider folderProvider;
    internal readonly ImapFolder folderContext;

    internal ImapFolderSource(ImapClient client, ImapFolderProvider folderProvider, ImapFolder folderContext)
    {
        this.client = client;
        this.folderProvider = folderProvider;
        this.folderContext = folderContext;
    }
}
