// The client an IMAP message finder is made over (ImapFolderSource.CreateMessagesFinder): all of a
// source's services share it.
using MailKit.Net.Imap;

namespace Morph.Engine.Email.Imap
{
    public partial class ImapMessagesFinder
    {
        internal readonly ImapClient Client;

        internal ImapMessagesFinder(ImapClient client)
        {
            Client = client;
        }
    }
}
