// The constructor of the IMAP message store (ImapFolderMessageStore.cs) that ImapFolderSource.CreateMessagesService
// calls: the opened folder the operations work on, and the server's Trash folder that MoveToTrashAsync moves to.
using MailKit;
using MailKit.Net.Imap;

sealed internal partial class ImapFolderMessageStore
{
    internal ImapFolderMessageStore(ImapClient client, ImapFolder folder)
    {
        Folder = folder;
        // Only a server with SPECIAL-USE (or XLIST) names its Trash folder; otherwise there is none to move to.
        TrashFolder = (client.Capabilities & (ImapCapabilities.SpecialUse | ImapCapabilities.XList)) != 0
            ? client.GetFolder(SpecialFolder.Trash)
            : null;
    }
}
