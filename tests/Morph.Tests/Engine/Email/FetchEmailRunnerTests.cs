using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine.Email;

// The fetch-e-mail runner the dispatch calls, over IMAP against a responder on 127.0.0.1.
public class FetchEmailRunnerTests
{
    private const string Header =
        "From: \"Ann\" <ann@example.com>\r\nTo: bob@example.com\r\nSubject: Invoices\r\n" +
        "Date: Tue, 05 Mar 2024 10:30:00 +0000\r\nMessage-ID: <m17@example.com>\r\n" +
        "Content-Type: text/plain; charset=us-ascii\r\n\r\n";
    private const string Body = "Two files attached.\r\n";

    /// <summary>One INBOX with one message (UID 17); every command is answered and recorded.</summary>
    internal static async Task<List<string>> Serve(TcpListener listener, string internalDate = "05-Mar-2024 10:30:00 +0000")
    {
        var seen = new List<string>();
        using TcpClient client = await listener.AcceptTcpClientAsync();
        using NetworkStream stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        async Task Send(string text) => await stream.WriteAsync(Encoding.ASCII.GetBytes(text));
        await Send("* OK [CAPABILITY IMAP4rev1] ready\r\n");
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            seen.Add(line);
            string tag = line.Split(' ')[0];
            string command = line.Substring(tag.Length + 1).ToUpperInvariant();
            if (command.StartsWith("CAPABILITY"))
                await Send("* CAPABILITY IMAP4rev1\r\n");
            else if (command.StartsWith("LIST \"\" \"\""))
                await Send("* LIST (\\Noselect) \"/\" \"\"\r\n");
            else if (command.StartsWith("LIST"))
                await Send("* LIST (\\HasNoChildren) \"/\" INBOX\r\n");
            else if (command.StartsWith("SELECT") || command.StartsWith("EXAMINE"))
                await Send("* FLAGS (\\Seen \\Deleted)\r\n* 1 EXISTS\r\n* 0 RECENT\r\n* OK [UIDVALIDITY 7] ok\r\n* OK [UIDNEXT 18] ok\r\n" +
                           "* OK [PERMANENTFLAGS (\\Seen \\Deleted)] ok\r\n" + tag + " OK [READ-WRITE] done\r\n");
            else if (command.StartsWith("UID SEARCH"))
                await Send("* SEARCH 17\r\n");
            else if (command.StartsWith("UID FETCH") && command.Contains("BODY.PEEK["))
            {
                var items = Regex.Matches(command, @"BODY\.PEEK\[([^\]]*)\]").Select(m => m.Groups[1].Value)
                    .Select(s => $"BODY[{s}] {{{Section(s).Length}}}\r\n{Section(s)}");
                await Send("* 1 FETCH (UID 17 " + string.Join(" ", items) + ")\r\n");
            }
            else if (command.StartsWith("UID FETCH"))
                await Send("* 1 FETCH (UID 17 RFC822.SIZE " + (Header.Length + Body.Length) + " INTERNALDATE \"" + internalDate + "\" " +
                           "ENVELOPE (\"Tue, 05 Mar 2024 10:30:00 +0000\" \"Invoices\" ((\"Ann\" NIL \"ann\" \"example.com\")) " +
                           "((\"Ann\" NIL \"ann\" \"example.com\")) ((\"Ann\" NIL \"ann\" \"example.com\")) ((NIL NIL \"bob\" \"example.com\")) " +
                           "NIL NIL NIL \"<m17@example.com>\") " +
                           "BODYSTRUCTURE (\"TEXT\" \"PLAIN\" (\"CHARSET\" \"us-ascii\") NIL NIL \"7BIT\" " + Body.Length + " 1 NIL NIL NIL NIL))\r\n");
            else if (command.StartsWith("LOGOUT"))
            {
                await Send("* BYE\r\n" + tag + " OK done\r\n");
                break;
            }
            if (!command.StartsWith("SELECT") && !command.StartsWith("EXAMINE"))
                await Send(tag + " OK done\r\n");
        }
        return seen;
    }

    private static string Section(string name) => name == "HEADER" || name.EndsWith("MIME") ? Header : name == "" ? Header + Body : Body;

    [Fact]
    public async Task Fetch_email_reads_the_inbox_message_over_imap_into_rows()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task<List<string>> served = Serve(listener);
        var connector = new EmailDataConnector
        {
            ImapServerAddress = "127.0.0.1",
            ImapPort = ((IPEndPoint)listener.LocalEndpoint).Port,
            ImapEncryption = EmailEncryption.None,
            LoginEmail = "bob@example.com",
            Password = "secret",
        };
        var action = new FetchEmailAction { FetchMessageId = false };
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(Array.Empty<Field>()) };
        connector.Name = "mail";
        var shared = new DataConnectorCollection { connector };
        action.SetDataConnectorReference("mail", true);
        var context = new EvaluationContext(new Model(project.StartModule), new RunSessionConfig(shared, null, null, null, null, null), CancellationToken.None, null, "test");

        var result = await AttachmentFetchFlows.ExecuteFetchEmailAsync(context, action);
        List<string> seen = await served;
        listener.Stop();

        Assert.Contains(seen, l => l.EndsWith("LOGIN bob@example.com secret"));
        Assert.Contains(seen, l => l.EndsWith("SELECT INBOX"));
        Assert.Equal(new[] { Cell.ToText("\"Ann\" <ann@example.com>"), Cell.ToText("bob@example.com"), Cell.Nothing },
            result.Fields.Take(3).Select(f => f[0]));
        Assert.Equal(8, result.Fields.Length);
        Assert.Equal(new[] { Cell.ToText("Invoices"), Cell.Nothing }, result.Fields.Skip(4).Take(2).Select(f => f[0]));
        Assert.Equal("Two files attached.", result.Fields[6][0].ToString().TrimEnd());
        Assert.Equal(Cell.NewNumber(Header.Length + Body.Length), result.Fields[7][0]);
    }

    // Saving into one folder beside a file of the same name: the copy is renamed, so a rollback removes the copy and
    // not the file that was there.
    [Fact]
    public void Saving_into_one_folder_beside_a_same_named_file_rolls_back_the_copy_only()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string download = Path.Combine(folder, "download");
        Directory.CreateDirectory(download);
        try
        {
            File.WriteAllText(Path.Combine(folder, "a.txt"), "user");
            string attachment = Path.Combine(download, "a.txt");
            File.WriteAllText(attachment, "mail");

            var saved = AttachmentFetchFlows.CopyAttachmentsWithRename(folder, new Morph.CSContracts.DataContracts.AttachmentSource("m", download, new[] { attachment }),
                AttachmentFetchFlows.IdentityNameMapper.Instance, CancellationToken.None);
            AttachmentFetchFlows.DeleteSavedResults(new[] { saved });

            Assert.Equal(new[] { Path.Combine(folder, "a.txt") }, Directory.GetFiles(folder));
            Assert.Equal("user", File.ReadAllText(Path.Combine(folder, "a.txt")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
