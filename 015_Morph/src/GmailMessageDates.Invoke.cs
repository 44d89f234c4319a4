// The Invoke bodies of the Gmail message-listing steps declared in GmailMessageDates.cs.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;
using Ply;

#nullable disable

internal static partial class GmailMessageDates
{
    /// <summary>
    /// The part of the attachments filter the driver's search can apply.
    /// </summary>
    internal static EmailAttachmentsSimpleFilter ToSimpleFilter(AttachmentsFilter filter)
    {
        if (filter.Equals(AttachmentsFilter.HasAny))
        {
            return EmailAttachmentsSimpleFilter.Present;
        }
        if (filter.Equals(AttachmentsFilter.HasNone))
        {
            return EmailAttachmentsSimpleFilter.NotPresent;
        }
        return EmailAttachmentsSimpleFilter.Any;
    }

    internal sealed partial class ListMessageIdsStep
    {
        /// <summary>
        /// Hands the search mode and the filter to the driver's search as its plain arguments.
        /// </summary>
        public override Ply<GmailMessageIdentity[]> Invoke(Unit unit)
        {
            FetchEmailMode mode = FetchEmailMode.LastMessages;
            int lastMessages = 0;
            int lastHours = 0;
            DateTime after = DateTime.MinValue;
            if (SearchMode is MessagesSearchMode.LastMessages last)
            {
                lastMessages = last.Item;
            }
            else if (SearchMode is MessagesSearchMode.LastHours hours)
            {
                mode = FetchEmailMode.LastHours;
                lastHours = hours.Item;
            }
            else
            {
                mode = FetchEmailMode.AfterDateTime;
                after = ((MessagesSearchMode.AfterDateTime)SearchMode).Item;
            }
            FetchEmailReadState readState = Filter.ReadState.IsRead ? FetchEmailReadState.Read : Filter.ReadState.IsUnread ? FetchEmailReadState.Unread : FetchEmailReadState.Any;
            TaskAwaiter<GmailMessageIdentity[]> awaiter = Client.Driver.ListMessages(Label.ID, mode, lastMessages, lastHours, after, readState, Operators.DefaultArg(Filter.SenderContains, null), Operators.DefaultArg(Filter.SubjectContains, null), AttachmentsFilter, Token).GetAwaiter();
            return TplPrimitives.Binder<GmailMessageIdentity[]>.Await<TaskAwaiter<GmailMessageIdentity[]>, GmailMessageIdentity[]>(ref awaiter, new AwaitMessagesStep(awaiter));
        }
    }

    internal sealed partial class AwaitMessagesStep
    {
        public override Ply<GmailMessageIdentity[]> Invoke(Unit unit)
        {
            return TplPrimitives.ret(MessagesAwaiter.GetResult());
        }
    }

    internal sealed partial class ListAttachmentsStep
    {
        public override Ply<Tuple<GmailMessageIdentity, DateTime>[]> Invoke(Unit unit)
        {
            TaskAwaiter<GmailMessageIdentity[]> awaiter = TplPrimitives.runAsTask(new ListMessageIdsStep(Client, Label, Filter, ToSimpleFilter(AttachmentsFilter), SearchMode, Token)).GetAwaiter();
            return TplPrimitives.Binder<Tuple<GmailMessageIdentity, DateTime>[]>.Await<TaskAwaiter<GmailMessageIdentity[]>, GmailMessageIdentity[]>(ref awaiter, new AwaitAttachmentsStep(Client, AttachmentsFilter, Cursor, Token, awaiter));
        }
    }

    internal sealed partial class AwaitAttachmentsStep
    {
        /// <summary>
        /// The image-aware filters are checked per message through the fetcher: HasNonImage keeps
        /// the messages with an attachment that is not an inline image, HasNoneOrOnlyImages the
        /// others.
        /// </summary>
        public override Ply<Tuple<GmailMessageIdentity, DateTime>[]> Invoke(Unit unit)
        {
            GmailMessageIdentity[] listed = AttachmentsAwaiter.GetResult();
            Task<GmailMessageIdentity[]> kept;
            if (AttachmentsFilter.Equals(AttachmentsFilter.HasNonImage) || AttachmentsFilter.Equals(AttachmentsFilter.HasNoneOrOnlyImages))
            {
                bool wanted = AttachmentsFilter.Equals(AttachmentsFilter.HasNonImage);
                kept = KeepByAttachmentsAsync(Cursor, listed, wanted, Token);
            }
            else
            {
                kept = Task.FromResult(listed);
            }
            TaskAwaiter<GmailMessageIdentity[]> awaiter = kept.GetAwaiter();
            return TplPrimitives.Binder<Tuple<GmailMessageIdentity, DateTime>[]>.Await<TaskAwaiter<GmailMessageIdentity[]>, GmailMessageIdentity[]>(ref awaiter, new FetchMessagesStep(Client, Token, awaiter));
        }
    }

    internal static async Task<GmailMessageIdentity[]> KeepByAttachmentsAsync(IMessageFetcher<GmailMessageIdentity> fetcher, GmailMessageIdentity[] identities, bool wanted, System.Threading.CancellationToken token)
    {
        var kept = new System.Collections.Generic.List<GmailMessageIdentity>();
        foreach (GmailMessageIdentity identity in identities)
        {
            if (await fetcher.CheckMessageHasAttachments(identity, false, token).ConfigureAwait(false) == wanted)
            {
                kept.Add(identity);
            }
        }
        return kept.ToArray();
    }

    internal sealed partial class FetchMessagesStep
    {
        public override Ply<Tuple<GmailMessageIdentity, DateTime>[]> Invoke(Unit unit)
        {
            GmailMessageIdentity[] identities = MessagesAwaiter.GetResult();
            TaskAwaiter<Tuple<GmailMessageIdentity, DateTime>[]> awaiter = Task.WhenAll(identities.Select(identity => GetMessageDateAsync(Client, Token, identity))).GetAwaiter();
            return TplPrimitives.Binder<Tuple<GmailMessageIdentity, DateTime>[]>.Await<TaskAwaiter<Tuple<GmailMessageIdentity, DateTime>[]>, Tuple<GmailMessageIdentity, DateTime>[]>(ref awaiter, new AwaitDatedMessagesStep(awaiter));
        }
    }

    internal sealed partial class AwaitDatedMessagesStep
    {
        public override Ply<Tuple<GmailMessageIdentity, DateTime>[]> Invoke(Unit unit)
        {
            return TplPrimitives.ret(DatedMessagesAwaiter.GetResult());
        }
    }

    internal sealed partial class MessageIdentityStep
    {
        public override Ply<Tuple<GmailMessageIdentity, DateTime>> Invoke(Unit unit)
        {
            TaskAwaiter<GmMessage> awaiter = Client.Driver.GetMessageAsync(Identity.Message.ID, Token).GetAwaiter();
            return TplPrimitives.Binder<Tuple<GmailMessageIdentity, DateTime>>.Await<TaskAwaiter<GmMessage>, GmMessage>(ref awaiter, new MessageDateStep(Identity, awaiter));
        }
    }

    internal sealed partial class MessageDateStep
    {
        public override Ply<Tuple<GmailMessageIdentity, DateTime>> Invoke(Unit unit)
        {
            return ToDatedIdentity(Identity, MessageAwaiter.GetResult());
        }
    }
}
