using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Xunit;

namespace Morph.Tests.Engine;

/// <summary>
/// The Gmail messages service's check of found messages (MessageBatchOps.MapMessageResults over
/// GmailGateway): a message counts as in the folder only when it carries the folder's label.
/// </summary>
public class GmailMessageBatchTests
{
    private static GmMessage Message(string id, params string[] labels) => new GmMessage { ID = id, LabelIds = new List<string>(labels) };

    [Fact]
    public void Found_messages_outside_the_label_become_errors_and_lookup_errors_pass_through_in_order()
    {
        var label = new GmLabel { ID = "Label_7", Name = "Invoices" };
        var gateway = new GmailGateway(null, label);
        var lookupError = new Exception("not found");
        var results = new[]
        {
            FSharpResult<GmMessage, Exception>.NewOk(Message("m1", "INBOX", "Label_7")),
            FSharpResult<GmMessage, Exception>.NewError(lookupError),
            FSharpResult<GmMessage, Exception>.NewOk(Message("m3", "INBOX")),
            FSharpResult<GmMessage, Exception>.NewOk(new GmMessage { ID = "m4" }),
        };

        FSharpResult<string, Exception>[] mapped = MessageBatchOps.MapMessageResults(gateway, label, results).Result;

        Assert.Equal(4, mapped.Length);
        Assert.True(mapped[0].IsOk);
        Assert.Equal("m1", mapped[0].ResultValue);
        Assert.Same(lookupError, mapped[1].ErrorValue);
        Assert.True(mapped[2].IsError);
        Assert.True(mapped[3].IsError);
    }
}
