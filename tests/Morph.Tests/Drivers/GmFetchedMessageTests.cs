using System;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Xunit;

namespace Morph.Tests.Drivers;

// The e-mail actions put every fetcher's received date into the same column; the IMAP and Exchange fetchers give it in
// local time, so a Gmail message's internal date (Unix milliseconds) comes out as local time too.
public sealed class GmFetchedMessageTests
{
    [Fact]
    public void The_received_date_is_the_internal_date_in_local_time()
    {
        long internalDate = 1709634600000; // 2024-03-05 10:30 UTC
        var fetched = GmFetchedMessage.FromGmailMessage(new GmMessage { ID = "m1", InternalDate = internalDate });

        Assert.Equal(DateTimeKind.Local, fetched.Received!.Value.Kind);
        Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(internalDate).LocalDateTime, fetched.Received.Value);
    }

    // The message ID column of a fetch is what the mark/delete/move e-mail commands take back (EmailCommandMarkDelete's
    // column of message IDs; the IMAP fetcher gives the UID, Exchange the item ID): for Gmail, the message's Gmail ID.
    [Fact]
    public void The_message_id_is_the_gmail_id_the_commands_take_back()
    {
        var message = new GmMessage
        {
            ID = "18e0c2a5b7d4f1a2",
            Payload = new GmMessagePart { Headers = new System.Collections.Generic.List<GmMessageHeader> { new GmMessageHeader { Name = "Message-ID", Value = "<CAabc@mail.gmail.com>" } } }
        };

        Assert.Equal("18e0c2a5b7d4f1a2", GmFetchedMessage.FromGmailMessage(message).MessageId);
    }
}
