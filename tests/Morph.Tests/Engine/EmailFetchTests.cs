using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using Microsoft.FSharp.Core;
using MimeKit;
using Morph.Engine.Email;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

/// <summary>
/// E-mail parsing of a message the test builds: the IMAP route's steps after the download (body
/// text, the fetched record, the attachment files) and the rows the fetch action makes of them.
/// </summary>
public class EmailFetchTests
{
    private static MimeMessage Parsed(MimeMessage message)
    {
        var buffer = new MemoryStream();
        message.WriteTo(buffer);
        buffer.Position = 0;
        return MimeMessage.Load(buffer);
    }

    private static MimeMessage Built()
    {
        var message = new MimeMessage();
        message.From.Add(new MailboxAddress("Ann", "ann@example.com"));
        message.To.Add(MailboxAddress.Parse("bob@example.com"));
        message.Cc.Add(MailboxAddress.Parse("carol@example.com"));
        message.Bcc.Add(MailboxAddress.Parse("dan@example.com"));
        message.Subject = "Invoices";
        var body = new BodyBuilder { TextBody = "Two files attached.", HtmlBody = "<p>Two files attached.</p>" };
        body.Attachments.Add("a.csv", Encoding.UTF8.GetBytes("x,y\n1,2\n"));
        body.Attachments.Add("a.csv", Encoding.UTF8.GetBytes("second"));
        message.Body = body.ToMessageBody();
        return message;
    }

    /// <summary>The summary the server gives for the message (UID, envelope, internal date, size).</summary>
    private static MessageSummary Summary(MimeMessage message, DateTimeOffset received) => new MessageSummary(0)
    {
        UniqueId = new UniqueId(17),
        Envelope = new Envelope { Subject = message.Subject },
        InternalDate = received,
        Size = 1234,
    };

    [Fact]
    public void Downloaded_message_gives_its_record_attachment_files_and_rows()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            MimeMessage message = Parsed(Built());
            var received = new DateTimeOffset(2024, 3, 5, 10, 30, 0, TimeSpan.Zero);
            MessageSummary summary = Summary(message, received);
            summary.Envelope.From.AddRange(message.From);
            summary.Envelope.To.AddRange(message.To);
            summary.Envelope.Cc.AddRange(message.Cc);
            summary.Envelope.Bcc.AddRange(message.Bcc);

            // The bodies as the steps read the downloaded text and HTML parts.
            FSharpOption<string> text = MessageBodyFetcher.ReadPlainText(message.BodyParts.OfType<TextPart>().First(p => p.IsPlain)).Result;
            FSharpOption<string> html = MessageBodyFetcher.ReadHtmlText(message.BodyParts.OfType<TextPart>().First(p => p.IsHtml)).Result;
            var cc = new InternetAddressList(summary.Envelope.Cc.Concat(summary.Envelope.Bcc));
            TaskAwaiter<FSharpOption<string>> htmlDone = Task.FromResult(html).GetAwaiter();
            FetchedMessage record = new MessageBodyFetcher.ResolveSenderAwaitStep(summary, cc, text, htmlDone).Invoke(null).Result.Value.Item2;

            // The downloaded attachment parts, named and written to the folder.
            FSharpFunc<string, string> names = MailAttachmentWorkflow.UniqueNameMapper();
            Tuple<MimeEntity, string>[] parts = message.Attachments.Select(a => MailAttachmentWorkflow.ResolvePartName(names, a).Result).ToArray();
            string[] files = MailAttachmentWorkflow.SaveAttachmentsAsync(CancellationToken.None, true, folder, summary, parts).Result;

            Assert.Equal("<p>Two files attached.</p>", record.HtmlContent.Value);
            Assert.Equal(new[] { Path.Combine(folder, "a.csv"), Path.Combine(folder, "a (2).csv") }, files);
            Assert.Equal("x,y\n1,2\n", File.ReadAllText(files[0]));
            Assert.Equal("second", File.ReadAllText(files[1]));

            Field[] fields = DatasetBuilder.BuildDataset(new[] { Tuple.Create(record, AttachmentResult.Create(files)) }, true, true, CancellationToken.None);

            Assert.All(fields, f => Assert.Equal(2, f.Length));
            Assert.Equal(Cell.ToText("\"Ann\" <ann@example.com>"), fields[0][1]);
            Assert.Equal(Cell.ToText("bob@example.com"), fields[1][1]);
            Assert.Equal(Cell.ToText("carol@example.com, dan@example.com"), fields[2][1]);
            Assert.Equal(Cell.NewNumber(Convert.ToDecimal(received.LocalDateTime.ToOADate())), fields[3][1]);
            Assert.Equal(Cell.ToText("Invoices"), fields[4][1]);
            // The message id in the text the IMAP message store reads back, so an e-mail command can take the column.
            IMessagesService<MailKit.Net.Imap.ImapFolder, UniqueId> store = new ImapFolderMessageStore(new MailKit.Net.Imap.ImapClient(), null);
            Assert.Equal(Cell.ToText(store.MessageIdToString(summary.UniqueId)), fields[5][1]);
            Assert.Equal(Cell.Nothing, fields[6][1]);
            Assert.Equal(Cell.ToText(files[1]), fields[7][1]);
            Assert.Equal(Cell.ToText("Two files attached."), fields[8][1]);
            Assert.Equal(Cell.NewNumber(1234m), fields[9][1]);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Attached_message_is_written_whole_under_its_disposition_name()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var inner = new MimeMessage { Subject = "Inner" };
            inner.From.Add(MailboxAddress.Parse("eve@example.com"));
            inner.Body = new TextPart("plain") { Text = "inner body" };
            var outer = new BodyBuilder { TextBody = "see attached" };
            outer.Attachments.Add("forwarded.eml", Encoding.ASCII.GetBytes(ToText(inner)), new ContentType("message", "rfc822"));
            var message = new MimeMessage { Subject = "Fwd", Body = outer.ToMessageBody() };
            message = Parsed(message);

            MimeEntity attached = message.Attachments.Single();
            Tuple<MimeEntity, string> part = MailAttachmentWorkflow.ResolvePartName(MailAttachmentWorkflow.UniqueNameMapper(), attached).Result;
            string[] files = MailAttachmentWorkflow.SaveAttachmentsAsync(CancellationToken.None, true, folder, Summary(message, DateTimeOffset.Now), new[] { part }).Result;

            Assert.IsType<MessagePart>(attached);
            Assert.Equal(new[] { Path.Combine(folder, "forwarded.eml") }, files);
            Assert.Equal("inner body", MimeMessage.Load(files[0]).TextBody.TrimEnd());
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Summary_without_recipients_uid_date_or_size_gives_none_for_them()
    {
        var summary = new MessageSummary(0) { Envelope = new Envelope { Subject = "Alone" } };
        summary.Envelope.From.Add(MailboxAddress.Parse("ann@example.com"));
        TaskAwaiter<FSharpOption<string>> noHtml = Task.FromResult<FSharpOption<string>>(null).GetAwaiter();

        FetchedMessage record = new MessageBodyFetcher.ResolveSenderAwaitStep(summary, new InternetAddressList(), null, noHtml).Invoke(null).Result.Value.Item2;

        Assert.Equal("ann@example.com", record.From.Value);
        Assert.Equal("Alone", record.Subject.Value);
        Assert.Null(record.To);
        Assert.Null(record.Cc);
        Assert.Null(record.ReceivedOn);
        Assert.Null(record.MessageId);
        Assert.Null(record.Size);
        Assert.Null(record.PureTextContent);
    }

    [Fact]
    public void A_multipart_is_no_attachment_and_is_refused_before_naming()
    {
        var mapped = 0;
        FSharpFunc<string, string> names = FSharpFunc<string, string>.FromConverter(n => { mapped++; return n; });

        Assert.ThrowsAny<Exception>(() => MailAttachmentWorkflow.GetAttachmentFileName(new Multipart("mixed"), names));
        Assert.Equal(0, mapped);
    }

    [Fact]
    public void Found_ids_keep_their_order_and_an_id_the_server_lacks_becomes_not_found()
    {
        var kept = new UniqueId(7, 1);
        var gone = new UniqueId(7, 2);
        var failed = new InvalidOperationException();
        FSharpResult<UniqueId, Exception>[] requested =
        {
            FSharpResult<UniqueId, Exception>.NewOk(gone),
            FSharpResult<UniqueId, Exception>.NewError(failed),
            FSharpResult<UniqueId, Exception>.NewOk(kept),
        };
        IMessageSummary[] onServer = { new MessageSummary(0) { UniqueId = kept } };

        FSharpResult<UniqueId, Exception>[] found = ImapOperations.MatchResultsToSummaries(requested, onServer).Result;

        Assert.Equal(3, found.Length);
        Assert.IsType<Morph.CSContracts.MailMessageNotFoundException>(found[0].ErrorValue);
        Assert.Same(failed, found[1].ErrorValue);
        Assert.Equal(kept, found[2].ResultValue);
    }

    private static string ToText(MimeMessage message)
    {
        var buffer = new MemoryStream();
        message.WriteTo(buffer);
        return Encoding.ASCII.GetString(buffer.ToArray());
    }
}
