using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.Engine.Email;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine.Email;

// The send-e-mail runner over SMTP against a responder on 127.0.0.1.
public class SendEmailRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-send").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>Accepts one message and gives back the AUTH line and the DATA text.</summary>
    private static async Task<(string auth, string data)> Serve(TcpListener listener)
    {
        using TcpClient client = await listener.AcceptTcpClientAsync();
        using NetworkStream stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        async Task Send(string text) => await stream.WriteAsync(Encoding.ASCII.GetBytes(text + "\r\n"));
        string auth = null;
        var data = new StringBuilder();
        await Send("220 ready");
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            if (line.StartsWith("EHLO")) await Send("250-localhost\r\n250 AUTH PLAIN");
            else if (line.StartsWith("AUTH")) { auth = line; await Send("235 ok"); }
            else if (line == "DATA")
            {
                await Send("354 go");
                while ((line = await reader.ReadLineAsync()) != ".") data.AppendLine(line);
                await Send("250 queued");
            }
            else if (line == "QUIT") { await Send("221 bye"); break; }
            else await Send("250 ok");
        }
        return (auth, data.ToString());
    }

    private (SendEmailAction action, EvaluationContext context) Place(int port, int limitMegabytes)
    {
        string file = Path.Combine(_folder, "a.csv");
        File.WriteAllText(file, "x,y\n1,2\n");
        var action = new SendEmailAction
        {
            Recipients = new TypifiedText { Value = "bob@example.com" },
            Subject = new Morph.CSContracts.TypifiedExpression("Report", TypifiedExpressionType.Constant),
            Message = "Load done",
        };
        action.AttachmentFileNames.Add(new TypifiedPath(file, false));
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }),
        };
        var connector = new EmailDataConnector
        {
            Name = "mail",
            SmtpServerAddress = "127.0.0.1",
            SmtpPort = port,
            SmtpEncryption = EmailEncryption.None,
            LoginEmail = "ann@example.com",
            Password = "secret",
            IsAccountSender = true,
            MaxAttachmentSize = limitMegabytes,
        };
        action.SetDataConnectorReference("mail", true);
        var config = new RunSessionConfig(new DataConnectorCollection { connector }, null, null, null, null, null);
        return (action, new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test"));
    }

    [Fact]
    public async Task Send_email_sends_the_message_with_its_attachment_and_passes_the_input_through()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var served = Serve(listener);
        var (action, context) = Place(((IPEndPoint)listener.LocalEndpoint).Port, 10);

        var result = await Send.SendEmailActionAsync(context, false, action);
        var (auth, data) = await served;
        listener.Stop();

        Assert.Equal("AUTH PLAIN " + Convert.ToBase64String(Encoding.ASCII.GetBytes("\0ann@example.com\0secret")), auth);
        Assert.Contains("Subject: Report", data);
        Assert.Contains("To: bob@example.com", data);
        Assert.Contains("Load done", data);
        Assert.Contains("a.csv", data);
        Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("x,y\n1,2\n")), data);
        Assert.Equal(new[] { "Id" }, Array.ConvertAll(result.Fields, f => f.Name));
    }

    // Run by the dispatch under the free licence (no feature granted), which sends plain text only.
    [Fact]
    public void A_run_under_the_free_licence_refuses_an_html_message()
    {
        var (action, placed) = Place(25, 10);
        action.IsMessageHtml = true;
        var free = new LicenseFeatures(false, false, false, false, false, false, false, null);

        Assert.Throws<LicenseException>(() => DispatchedRunnerTests.Dispatch(action, new EvaluationContext(placed.Model, placed.RunSessionConfig, CancellationToken.None, free, "test")));
    }

    [Fact]
    public async Task Attachments_over_the_connectors_limit_stop_the_send_before_connecting()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var (action, context) = Place(((IPEndPoint)listener.LocalEndpoint).Port, 1);
        File.WriteAllBytes(Path.Combine(_folder, "a.csv"), new byte[1048577]);

        var error = await Assert.ThrowsAsync<Exception>(() => Send.SendEmailActionAsync(context, false, action));

        Assert.Contains("exceeds limit of 1 megabytes", error.Message);
        Assert.False(listener.Pending());
        listener.Stop();
    }
}
