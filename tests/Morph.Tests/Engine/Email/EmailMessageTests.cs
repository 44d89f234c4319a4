using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Xunit;
using SmtpSender = Morph.Engine.Email.Smtp.Sender;

namespace Morph.Tests.Engine.Email;

public class EmailMessageTests
{
    private static EmailAttachment Attachment(string name, string text) =>
        new EmailAttachment { FileName = name, ContentStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) };

    private static MimeMessage RoundTrip(MimeMessage message)
    {
        var buffer = new MemoryStream();
        message.WriteTo(buffer);
        buffer.Position = 0;
        return MimeMessage.Load(buffer);
    }

    [Fact]
    public void Message_with_attachment_is_built_and_reads_back_as_sent()
    {
        var connector = new EmailDataConnector { LoginEmail = "robot@example.com", IsAccountSender = true };
        var email = new EmailMsg("ann@example.com, bob@example.com", "carol@example.com", "", "Monthly report",
            "<p>See attached</p>", true, new[] { Attachment("report.csv", "a,b\n1,2\n") });

        var parsed = RoundTrip(SmtpSender.CreateMessage(email, connector));

        Assert.Equal("robot@example.com", parsed.From.Mailboxes.Single().Address);
        Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, parsed.To.Mailboxes.Select(m => m.Address));
        Assert.Equal("carol@example.com", parsed.Cc.Mailboxes.Single().Address);
        Assert.Empty(parsed.Bcc);
        Assert.Equal("Monthly report", parsed.Subject);
        Assert.Equal("<p>See attached</p>", parsed.HtmlBody);
        Assert.Null(parsed.TextBody);
        var attachment = Assert.IsType<MimePart>(parsed.Attachments.Single());
        Assert.Equal("report.csv", attachment.FileName);
        Assert.Equal(ContentEncoding.Base64, attachment.ContentTransferEncoding);
        var content = new MemoryStream();
        attachment.Content.DecodeTo(content);
        Assert.Equal("a,b\n1,2\n", Encoding.UTF8.GetString(content.ToArray()));
    }

    [Fact]
    public void Sender_setting_and_recipient_lists_follow_the_connector_and_parsing_rules()
    {
        var connector = new EmailDataConnector { LoginEmail = "robot@example.com", IsAccountSender = false, SenderEmail = " desk@example.com " };
        var plain = new EmailMsg("ann@example.com", "  ", "", "Hi", "text", false, Array.Empty<EmailAttachment>());

        var parsed = RoundTrip(SmtpSender.CreateMessage(plain, connector));

        // The override sender is used (trimmed), whitespace-only lists give no recipients, and a
        // message without attachments is its text part alone.
        Assert.Equal("desk@example.com", parsed.From.Mailboxes.Single().Address);
        Assert.Empty(parsed.Cc);
        var body = Assert.IsType<TextPart>(parsed.Body);
        Assert.True(body.IsPlain);
        Assert.Equal("text", body.Text.TrimEnd());

        var unparsable = new EmailMsg("not an address <<", "", "", "Hi", "text", false, Array.Empty<EmailAttachment>());
        Assert.Throws<FormatException>(() => SmtpSender.CreateMessage(unparsable, connector));
        connector.SenderEmail = "@@";
        Assert.Throws<Exception>(() => SmtpSender.CreateMessage(plain, connector));
    }

    [Fact]
    public void Equal_messages_have_equal_hashes()
    {
        var attachments = new[] { Attachment("a.txt", "x") };
        var first = new EmailMsg("ann@example.com", null, "", "S", "B", false, attachments);
        var second = new EmailMsg("ann@example.com", null, "", "S", "B", false, (EmailAttachment[])attachments.Clone());

        Assert.Equal(first, second);
        Assert.Equal(first.GetHashCode(), second.GetHashCode());
        Assert.NotEqual(first, new EmailMsg("ann@example.com", null, "", "S", "B", true, attachments));
    }
}
