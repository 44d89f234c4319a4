// The constructor of the IMAP message fetcher (FetchResult.cs) that ImapFolderSource.CreateMessagesFetcher
// calls: the opened folder, and the summary items each fetched message needs (its UID, envelope,
// delivery date, size and body structure, from which the text, HTML and attachment parts are found).
using MailKit;
using MailKit.Net.Imap;

internal sealed partial class ImapMessagesFetcher
{
    internal ImapMessagesFetcher(ImapClient client, ImapFolder folder)
    {
        Folder = folder;
        SummaryItems = MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.InternalDate | MessageSummaryItems.Size | MessageSummaryItems.BodyStructure;
    }
}
