// The Invoke bodies of the IMAP fetch steps declared in MessageBodyFetcher.cs: one message's summary,
// its text and HTML bodies, its attachments, and the after-fetch work on the found UIDs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using MimeKit;
using MailKit;
using Morph.CSContracts;
using Morph.Engine.Email;

internal static partial class MessageBodyFetcher
{
    internal sealed partial class FetchUidSummaryStep
    {
        /// <summary>Fetches the summary of the one message with the fetcher's summary items.</summary>
        public override Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> Invoke(Unit unit)
        {
            TaskAwaiter<IList<IMessageSummary>> awaiter = Folder.Folder.FetchAsync(new List<UniqueId> { Uid }, Folder.SummaryItems, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>.Await<TaskAwaiter<IList<IMessageSummary>>, IList<IMessageSummary>>(ref awaiter, new ListMessagesStep(Folder, Token, awaiter));
        }
    }

    internal sealed partial class ListMessagesStep
    {
        /// <summary>
        /// No summary (the message is gone) gives None. Otherwise Cc and Bcc are merged into one list
        /// and the plain-text body is fetched.
        /// </summary>
        public override Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> Invoke(Unit unit)
        {
            IList<IMessageSummary> summaries = Awaiter.GetResult();
            if (summaries.Count == 0)
            {
                return new Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>(null);
            }
            IMessageSummary summary = summaries[0];
            InternetAddressList addresses = new InternetAddressList(summary.Envelope.Cc.Concat(summary.Envelope.Bcc));
            TaskAwaiter<FSharpOption<string>> awaiter = FetchPlainTextBody(Folder, summary, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>.Await<TaskAwaiter<FSharpOption<string>>, FSharpOption<string>>(ref awaiter, new ResolveSenderStep(Folder, Token, summary, addresses, awaiter));
        }
    }

    internal sealed partial class ResolveSenderStep
    {
        /// <summary>Keeps the plain text and fetches the HTML body.</summary>
        public override Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> Invoke(Unit unit)
        {
            FSharpOption<string> text = Awaiter.GetResult();
            TaskAwaiter<FSharpOption<string>> awaiter = FetchHtmlBody(Folder, Summary, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>.Await<TaskAwaiter<FSharpOption<string>>, FSharpOption<string>>(ref awaiter, new ResolveSenderAwaitStep(Summary, Addresses, text, awaiter));
        }
    }

    internal sealed partial class ResolveSenderAwaitStep
    {
        /// <summary>
        /// Builds the fetched record from the envelope: an empty To or Cc list gives None, the date is
        /// the server's internal date in local time, the id is the UID in the text the IMAP message
        /// store reads back (MessageIdToString: validity, separator, UID; None when not valid), so an
        /// e-mail command can take the id column, the size None when the server gave none.
        /// </summary>
        public override Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> Invoke(Unit unit)
        {
            FSharpOption<string> html = Awaiter.GetResult();
            Envelope envelope = Summary.Envelope;
            FSharpOption<string> from = envelope.From != null ? FSharpOption<string>.Some(envelope.From.ToString()) : null;
            FSharpOption<string> to = envelope.To.Count > 0 ? FSharpOption<string>.Some(envelope.To.ToString()) : null;
            FSharpOption<string> cc = Addresses.Count > 0 ? FSharpOption<string>.Some(Addresses.ToString()) : null;
            FSharpOption<DateTime> receivedOn = Summary.InternalDate.HasValue ? FSharpOption<DateTime>.Some(Summary.InternalDate.Value.LocalDateTime) : null;
            FSharpOption<string> subject = envelope.Subject != null ? FSharpOption<string>.Some(envelope.Subject) : null;
            FSharpOption<string> messageId = Summary.UniqueId.IsValid ? FSharpOption<string>.Some(Summary.UniqueId.Validity.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667703247) + Summary.UniqueId.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)) : null;
            FSharpOption<decimal> size = Summary.Size.HasValue ? FSharpOption<decimal>.Some(Convert.ToDecimal(Summary.Size.Value)) : null;
            FetchedMessage record = new FetchedMessage(from, to, cc, receivedOn, subject, Name, html, messageId, size);
            return new Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>(FSharpOption<Tuple<IMessageSummary, FetchedMessage>>.Some(new Tuple<IMessageSummary, FetchedMessage>(Summary, record)));
        }
    }

    internal sealed partial class FetchPlainBodyStep
    {
        /// <summary>Downloads the summary's plain-text part.</summary>
        public override Ply<FSharpOption<string>> Invoke(Unit unit)
        {
            TaskAwaiter<MimeEntity> awaiter = Folder.Folder.GetBodyPartAsync(Summary.UniqueId, Summary.TextBody, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<string>>.Await<TaskAwaiter<MimeEntity>, MimeEntity>(ref awaiter, new ReadBodyPartStep(awaiter));
        }
    }

    internal sealed partial class ReadBodyPartStep
    {
        public override Ply<FSharpOption<string>> Invoke(Unit unit)
        {
            return ReadPlainText(Awaiter.GetResult());
        }
    }

    internal sealed partial class FetchHtmlBodyStep
    {
        /// <summary>Downloads the summary's HTML part.</summary>
        public override Ply<FSharpOption<string>> Invoke(Unit unit)
        {
            TaskAwaiter<MimeEntity> awaiter = Folder.Folder.GetBodyPartAsync(Summary.UniqueId, Summary.HtmlBody, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<string>>.Await<TaskAwaiter<MimeEntity>, MimeEntity>(ref awaiter, new ReadEntityTextStep(awaiter));
        }
    }

    internal sealed partial class ReadEntityTextStep
    {
        public override Ply<FSharpOption<string>> Invoke(Unit unit)
        {
            return ReadHtmlText(Awaiter.GetResult());
        }
    }

    internal sealed partial class FetchSingleMessageStep
    {
        /// <summary>Fetches the message and keeps only its record.</summary>
        public override Ply<FSharpOption<FetchedMessage>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> awaiter = Folder.FetchSummaryAsync(Uid, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<FetchedMessage>>.Await<TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>, FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>(ref awaiter, new AwaitMessageRecordStep(awaiter));
        }
    }

    internal sealed partial class AwaitMessageRecordStep
    {
        public override Ply<FSharpOption<FetchedMessage>> Invoke(Unit unit)
        {
            return ExtractRecord(Awaiter.GetResult());
        }
    }

    internal sealed partial class FindMessageStep
    {
        /// <summary>
        /// Fetches the message; its attachments are then stored in the folder Name (inline parts too
        /// when IsEnabled).
        /// </summary>
        public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> awaiter = Folder.FetchSummaryAsync(Uid, Token).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<FetchedMessage, string[]>>>.Await<TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>, FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>(ref awaiter, new FindByNameStep(Folder, Name, IsEnabled, Token, awaiter));
        }
    }

    internal sealed partial class FindByNameStep
    {
        /// <summary>A message that is gone gives None; a found one has its attachments stored.</summary>
        public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unit)
        {
            FSharpOption<Tuple<IMessageSummary, FetchedMessage>> found = Awaiter.GetResult();
            FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>> next = found == null
                ? EmptyNamesStep.Instance
                : new FindAndResolveStep(Folder, Name, IsEnabled, Token, found.Value.Item1, found.Value.Item2);
            TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awaiter = TplPrimitives.runAsTask(next).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<FetchedMessage, string[]>>>.Await<TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>>, FSharpOption<Tuple<FetchedMessage, string[]>>>(ref awaiter, new ResolveNamesStep(awaiter));
        }
    }

    internal sealed partial class ResolveNamesStep
    {
        public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unit)
        {
            return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(Awaiter.GetResult());
        }
    }

    internal sealed partial class FindAndResolveStep
    {
        /// <summary>Downloads and stores the message's attachments, then pairs the record with their paths.</summary>
        public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unit)
        {
            TaskAwaiter<string[]> awaiter = MailAttachmentWorkflow.GetAttachmentNamesAsync(Token, IsEnabled, Name, Folder.Folder, Summary).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<FetchedMessage, string[]>>>.Await<TaskAwaiter<string[]>, string[]>(ref awaiter, new ResolveRecordNamesStep(Record, awaiter));
        }
    }

    internal sealed partial class ResolveRecordNamesStep
    {
        public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unit)
        {
            return PairRecordWithNames(Record, Awaiter.GetResult());
        }
    }

    internal sealed partial class CheckUidStep
    {
        /// <summary>Fetches the body structure of the message to see whether it has attachments.</summary>
        public override Ply<bool> Invoke(Unit unit)
        {
            TaskAwaiter<IList<IMessageSummary>> awaiter = Folder.Folder.FetchAsync(new List<UniqueId> { Uid }, MessageSummaryItems.UniqueId | MessageSummaryItems.BodyStructure, Token).GetAwaiter();
            return TplPrimitives.Binder<bool>.Await<TaskAwaiter<IList<IMessageSummary>>, IList<IMessageSummary>>(ref awaiter, new ListAwaitStep(Folder, IsEnabled, Token, awaiter));
        }
    }

    internal sealed partial class ListAwaitStep
    {
        /// <summary>A message that is gone has no attachments.</summary>
        public override Ply<bool> Invoke(Unit unit)
        {
            IList<IMessageSummary> summaries = Awaiter.GetResult();
            if (summaries.Count == 0)
            {
                return new Ply<bool>(false);
            }
            TaskAwaiter<bool> awaiter = MailAttachmentWorkflow.HasAttachmentsAsync(Token, IsEnabled, Folder.Folder, summaries[0]).GetAwaiter();
            return TplPrimitives.Binder<bool>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new ExistsAwaitStep(awaiter));
        }
    }

    internal sealed partial class ExistsAwaitStep
    {
        public override Ply<bool> Invoke(Unit unit)
        {
            return new Ply<bool>(Awaiter.GetResult());
        }
    }

    internal sealed partial class ProcessUidsAccessStep
    {
        /// <summary>
        /// Nothing to do (no UIDs, or the option says so) gives unit at once; otherwise the folder is
        /// opened for writing first.
        /// </summary>
        public override Ply<Unit> Invoke(Unit unit)
        {
            if (Uids.Length == 0 || Access.AfterFetch == AfterFetchEmailOption.DoNothing)
            {
                return TplPrimitives.zero;
            }
            TaskAwaiter<FolderAccess> awaiter = Folder.Folder.OpenAsync(FolderAccess.ReadWrite, Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<FolderAccess>, FolderAccess>(ref awaiter, new ReadFolderAccessStep(Folder, Uids, Access, Token, awaiter));
        }
    }

    internal sealed partial class ReadFolderAccessStep
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            FolderAccess access = Awaiter.GetResult();
            return ProcessUidsSafely(Folder, Uids, Access, Token, access);
        }
    }

    internal sealed partial class ProcessUidsWithFallbackStep
    {
        /// <summary>Marks the messages read, or deletes them on the server, as the option says.</summary>
        public override Ply<Unit> Invoke(Unit unit)
        {
            switch (Access.AfterFetch)
            {
                case AfterFetchEmailOption.MarkRead:
                    {
                        TaskAwaiter awaiter = Folder.Folder.AddFlagsAsync(Uids, MessageFlags.Seen, true, Token).GetAwaiter();
                        return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new VoidAwaitStep(awaiter));
                    }
                case AfterFetchEmailOption.DeleteOnServer:
                    return new ProcessUidsStep(Folder, Uids, Token).Invoke(unit);
                default:
                    return TplPrimitives.zero;
            }
        }
    }

    internal sealed partial class ProcessUidsStep
    {
        /// <summary>Flags the messages deleted, then expunges them.</summary>
        public override Ply<Unit> Invoke(Unit unit)
        {
            TaskAwaiter awaiter = Folder.Folder.AddFlagsAsync(Uids, MessageFlags.Deleted, true, Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new ClearUidsStep(Folder, Uids, Token, awaiter));
        }
    }

    internal sealed partial class ClearUidsStep
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            TaskAwaiter awaiter = Folder.Folder.ExpungeAsync(Uids, Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter, Unit>(ref awaiter, new CompleteTaskStep(awaiter));
        }
    }

    internal sealed partial class CompleteTaskStep
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return TplPrimitives.zero;
        }
    }

    internal sealed partial class VoidAwaitStep
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return TplPrimitives.zero;
        }
    }
}
