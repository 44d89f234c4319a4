using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using MimeKit;
using Morph.Engine.Email;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine.Email;

public class FetchedMessageRowsTests
{
    private static FSharpOption<string> Some(string value) => FSharpOption<string>.Some(value);

    private static MimeMessage Parse(MimeMessage message)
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
        message.Subject = "Invoices";
        message.Date = new DateTimeOffset(2024, 3, 5, 10, 30, 0, TimeSpan.Zero);
        var body = new BodyBuilder { TextBody = "Two files attached." };
        body.Attachments.Add("a.csv", Encoding.UTF8.GetBytes("x,y\n1,2\n"));
        body.Attachments.Add("b.txt", Encoding.UTF8.GetBytes("hello"));
        message.Body = body.ToMessageBody();
        return message;
    }

    /// <summary>The fetched record as the IMAP fetcher makes it from a parsed message.</summary>
    private static FetchedMessage Fetched(MimeMessage parsed, string id) =>
        new FetchedMessage(Some(parsed.From.ToString()), Some(parsed.To.ToString()), Some(parsed.Cc.ToString()),
            FSharpOption<DateTime>.Some(parsed.Date.UtcDateTime), Some(parsed.Subject), Some(parsed.TextBody),
            null, Some(id), FSharpOption<decimal>.Some(1234m));

    private static string[] Save(MimeMessage parsed, string folder) =>
        parsed.Attachments.OfType<MimePart>().Select(part =>
        {
            string path = Path.Combine(folder, part.FileName);
            using (var file = File.Create(path))
                part.Content.DecodeTo(file);
            return path;
        }).ToArray();

    [Fact]
    public void Parsed_message_gives_one_row_per_attachment_with_its_fields()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            MimeMessage parsed = Parse(Built());
            string[] files = Save(parsed, folder);
            var entries = new[] { Tuple.Create(Fetched(parsed, "17"), AttachmentResult.Create(files)) };

            Field[] fields = DatasetBuilder.BuildDataset(entries, true, true, CancellationToken.None);

            Assert.Equal(10, fields.Length);
            Assert.All(fields, f => Assert.Equal(2, f.Length));
            for (int row = 0; row < 2; row++)
            {
                Assert.Equal(Cell.ToText("\"Ann\" <ann@example.com>"), fields[0][row]);
                Assert.Equal(Cell.ToText("bob@example.com"), fields[1][row]);
                Assert.Equal(Cell.ToText("carol@example.com"), fields[2][row]);
                Assert.Equal(Cell.NewNumber(Convert.ToDecimal(new DateTime(2024, 3, 5, 10, 30, 0).ToOADate())), fields[3][row]);
                Assert.Equal(Cell.ToText("Invoices"), fields[4][row]);
                Assert.Equal(Cell.ToText("17"), fields[5][row]);
                Assert.Equal(Cell.Nothing, fields[6][row]);
                Assert.Equal(Cell.ToText("Two files attached."), fields[8][row]);
                Assert.Equal(Cell.NewNumber(1234m), fields[9][row]);
            }
            Assert.Equal(Cell.ToText(Path.Combine(folder, "a.csv")), fields[7][0]);
            Assert.Equal(Cell.ToText(Path.Combine(folder, "b.txt")), fields[7][1]);
            Assert.Equal("x,y\n1,2\n", File.ReadAllText(Path.Combine(folder, "a.csv")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Message_without_attachments_keeps_one_row_and_the_flags_drop_body_and_attachment_columns()
    {
        var entries = new[]
        {
            Tuple.Create(new FetchedMessage(Some("ann@example.com"), null, null, FSharpOption<DateTime>.Some(new DateTime(50, 1, 1)),
                null, Some("text"), null, null, null), AttachmentResult.Empty)
        };

        Field[] all = DatasetBuilder.BuildDataset(entries, true, true, CancellationToken.None);
        Field[] reduced = DatasetBuilder.BuildDataset(entries, false, false, CancellationToken.None);

        Assert.All(all, f => Assert.Equal(1, f.Length));
        Assert.Equal(Cell.Nothing, all[7][0]);
        // A date before 1 January 100 is no OLE date: the cell is an error, not a failed dataset.
        Assert.True(all[3][0].IsError);
        Assert.Equal(all.Select(f => f.Name).Where((_, i) => i != 7 && i != 8), reduced.Select(f => f.Name));
    }

    [Fact]
    public void Cancelled_build_stops_before_the_first_message()
    {
        var entries = new[] { Tuple.Create(new FetchedMessage(null, null, null, null, null, null, null, null, null), AttachmentResult.Empty) };
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();

        Assert.Throws<OperationCanceledException>(() => DatasetBuilder.BuildDataset(entries, true, true, cancelled.Token));
    }
}
