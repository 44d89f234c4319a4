using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine.Email;

// The e-mail command through the dispatch, over IMAP against the responder of FetchEmailRunnerTests (one INBOX
// message, UID 17, UID validity 7).
public class EmailCommandRunnerTests
{
    [Fact]
    public async Task Mark_as_read_flags_the_found_message_and_adds_the_status_of_each_row()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task<List<string>> served = FetchEmailRunnerTests.Serve(listener);
        var action = new EmailCommandAction { CommandType = EmailCommandType.MarkAsRead };
        action.CommandMarkAsRead.MessageIdsColumnName = "Message";
        action.CommandMarkAsRead.FailureOption = EmailCommandFailureOption.AddColumnWithResult;
        var context = ConnectorRunnerTests.Place(action, action, new EmailDataConnector
        {
            ImapServerAddress = "127.0.0.1",
            ImapPort = ((IPEndPoint)listener.LocalEndpoint).Port,
            ImapEncryption = EmailEncryption.None,
            LoginEmail = "bob@example.com",
            Password = "secret",
        });
        // Message ids as the fetch step gives them: the UID validity and the UID, joined by the id separator.
        var ids = new[] { Cell.NewText("7_-166770324717"), Cell.NewText("7_-166770324799") };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Message", Compression.compressCells(CancellationToken.None, ids)) }),
        };

        var result = DispatchedRunnerTests.Dispatch(action, context);
        List<string> seen = await served;
        listener.Stop();

        Assert.Contains(seen, l => l.Contains("UID STORE 17 +FLAGS.SILENT (\\Seen)"));
        Assert.Equal(new[] { ids[0], ids[1] }, new[] { result.Fields[0][0], result.Fields[0][1] });
        Assert.Equal("_-1667697322", result.Fields[1][0].ToString());
        Assert.True(result.Fields[1][1].IsError);
    }
}
