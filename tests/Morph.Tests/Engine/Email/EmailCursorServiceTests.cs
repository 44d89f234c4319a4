using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Xunit;

namespace Morph.Tests.Engine.Email;

// The e-mail trigger's cursor service over IMAP against the responder of FetchEmailRunnerTests.
public class EmailCursorServiceTests
{
    private static async Task<FetchByCursorResult> Poll(DateTimeOffset received, DateTime cursor)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var served = FetchEmailRunnerTests.Serve(listener, received.ToUniversalTime().ToString("dd-MMM-yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture));
        var connector = new EmailDataConnector
        {
            ImapServerAddress = "127.0.0.1",
            ImapPort = ((IPEndPoint)listener.LocalEndpoint).Port,
            ImapEncryption = EmailEncryption.None,
            LoginEmail = "bob@example.com",
            Password = "secret",
        };

        FetchByCursorResult result = await new EmailCursorService().FetchNewMessages(CancellationToken.None, connector, EmailFolderDefinition.Inbox, EmailTriggerFilters.Empty, cursor, TimeSpan.FromDays(1));
        await served;
        listener.Stop();
        return result;
    }

    [Fact]
    public async Task A_message_after_the_cursor_is_fetched_and_moves_the_cursor_to_it()
    {
        var received = new DateTimeOffset(DateTime.UtcNow.AddMinutes(-10).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, TimeSpan.Zero);

        FetchByCursorResult result = await Poll(received, received.LocalDateTime.AddHours(-1));

        Assert.Equal(new[] { "7" + StringLookup.LookupString(-1667703247) + "17" }, result.FetchedMessageIds);
        Assert.Equal(received.LocalDateTime, result.NewCursor);
    }

    [Fact]
    public async Task A_message_at_the_cursor_is_not_fetched_again_and_the_cursor_stays()
    {
        var received = new DateTimeOffset(DateTime.UtcNow.AddMinutes(-10).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, TimeSpan.Zero);

        FetchByCursorResult result = await Poll(received, received.LocalDateTime);

        Assert.Empty(result.FetchedMessageIds);
        Assert.Equal(received.LocalDateTime, result.NewCursor);
    }

    [Fact]
    public async Task The_folders_of_an_Outlook_connector_are_listed_over_imap_as_for_a_mail_server()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = FetchEmailRunnerTests.Serve(listener);
        var connector = new OutlookDataConnector
        {
            ImapServerAddress = "127.0.0.1",
            ImapPort = ((IPEndPoint)listener.LocalEndpoint).Port,
            ImapEncryption = EmailEncryption.None,
            LoginEmail = "bob@example.com",
            Password = "secret",
        };

        var folders = await new EmailFolderNamesService(null).GetAllFolderNames(CancellationToken.None, connector.ToDefaultChoice());
        listener.Stop();

        Assert.Contains("INBOX", folders);
    }
}
