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
