// The messages service of the Gmail e-mail service factory (GmailEmailServiceFactory,
// Morph/Engine/Email/ImapSync.GmailFactory.cs), bound to the label the factory resolved.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;

#nullable disable

/// <summary>
/// Works on Gmail messages by their ID through the driver. Every operation reports its failure as
/// an Error result instead of throwing, so one failing message does not stop a batch.
/// </summary>
[Serializable]
internal sealed class GmailGateway : IMessagesService<GmLabel, string>
{
    internal GmailDriver Driver;

    internal GmLabel Label;

    internal GmailGateway(GmailDriver driver, GmLabel label)
    {
        Driver = driver;
        Label = label;
    }

    /// <summary>
    /// A message counts as in the folder when it carries the folder's label.
    /// </summary>
    internal FSharpResult<GmMessage, Exception> ProcessMessage(GmLabel label, GmMessage message)
    {
        if (message.LabelIds != null && message.LabelIds.Contains(label.ID))
        {
            return FSharpResult<GmMessage, Exception>.NewOk(message);
        }
        return FSharpResult<GmMessage, Exception>.NewError(new Exception("The message " + message.ID + " is not in the folder " + label.Name + "."));
    }

    internal string MessageToString(GmMessage message)
    {
        return message.ID;
    }

    private async Task<FSharpResult<GmMessage, Exception>> GetMessageResult(string messageId, CancellationToken cancellationToken)
    {
        try
        {
            return FSharpResult<GmMessage, Exception>.NewOk(await Driver.GetMessageAsync(messageId, cancellationToken).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return FSharpResult<GmMessage, Exception>.NewError(ex);
        }
    }

    private static async Task<FSharpResult<T, Exception>> Run<T>(Func<Task<T>> operation)
    {
        try
        {
            return FSharpResult<T, Exception>.NewOk(await operation().ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return FSharpResult<T, Exception>.NewError(ex);
        }
    }

    async Task<FSharpResult<string, Exception>[]> IMessagesService<GmLabel, string>.FindExistingMessages(CancellationToken cancellationToken, GmLabel folder, string[] messageIds)
    {
        var results = new FSharpResult<GmMessage, Exception>[messageIds.Length];
        for (int i = 0; i < messageIds.Length; i++)
        {
            results[i] = await GetMessageResult(messageIds[i], cancellationToken).ConfigureAwait(false);
        }
        return MessageBatchOps.MapMessageResults(this, folder, results).Result;
    }

    Task<FSharpResult<string, Exception>> IMessagesService<GmLabel, string>.MoveToFolderAsync(CancellationToken cancellationToken, GmLabel folder, string message)
    {
        return Run(async () => (await Driver.MoveMessageToFolderAsync(message, Label.ID, folder.ID, cancellationToken).ConfigureAwait(false)).ID);
    }

    Task<FSharpResult<string, Exception>> IMessagesService<GmLabel, string>.MoveToTrashAsync(CancellationToken cancellationToken, string message)
    {
        return Run(async () => (await Driver.TrashMessageAsync(message, cancellationToken).ConfigureAwait(false)).ID);
    }

    Task<FSharpResult<Unit, Exception>> IMessagesService<GmLabel, string>.DeleteAsync(CancellationToken cancellationToken, string message)
    {
        return Run<Unit>(async () => { await Driver.DeleteMessageAsync(message, cancellationToken).ConfigureAwait(false); return null; });
    }

    Task<FSharpResult<Unit, Exception>> IMessagesService<GmLabel, string>.MarkAsReadAsync(CancellationToken cancellationToken, string message)
    {
        return Run<Unit>(async () => { await Driver.MarkMessageAsRead(message, cancellationToken).ConfigureAwait(false); return null; });
    }

    Task<FSharpResult<Unit, Exception>> IMessagesService<GmLabel, string>.MarkAsUnreadAsync(CancellationToken cancellationToken, string message)
    {
        return Run<Unit>(async () => { await Driver.MarkMessageAsUnread(message, cancellationToken).ConfigureAwait(false); return null; });
    }

    string IMessagesService<GmLabel, string>.MessageIdToString(string message)
    {
        return message;
    }
}
