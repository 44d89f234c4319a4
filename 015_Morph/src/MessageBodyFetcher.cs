/*
 * Reads mail message bodies and records from an ImapMessagesFetcher through Ply task steps. Each
 * nested step type derives from FSharpFunc, a function object from unit (or, for the error
 * handler, an exception) to a Ply. Each step keeps the values it was built with in public fields:
 * the fetcher, UIDs, a message summary, a cancellation token or the TaskAwaiter of a pending task.
 * The static methods choose a step and hand it to TplPrimitives, where runAsTask turns it into a
 * Task and tryWith pairs it with an error handler. Optional values are FSharpOption, whose None is
 * null, so an absent body or record travels as null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using MimeKit;
using MailKit;
using Morph.Engine.Email;

internal static partial class MessageBodyFetcher
{
    /// <summary>
    /// Wraps the text of an already obtained body part as Some in a completed Ply. The entity must
    /// be a TextPart, since any other MimeEntity makes the cast throw InvalidCastException, and a
    /// null entity fails when Text is read. Whatever Text returns, even an empty string, becomes
    /// Some, never None.
    /// </summary>
    internal static Ply<FSharpOption<string>> ReadPlainText(MimeEntity entity)
    {
        string text = ((TextPart)entity).Text;
        return new Ply<FSharpOption<string>>(FSharpOption<string>.Some(text));
    }

    /// <summary>
    /// Runs the plain-text body fetch as a Task of an optional string. When the summary lists no
    /// text body part, the fetcher is not used, and the shared EmptyPlainTextStep completes the
    /// task with None. Otherwise a FetchPlainBodyStep carrying the fetcher, summary and token is
    /// run, so the null check picks between building a fetch step and an immediate None.
    /// </summary>
    internal static Task<FSharpOption<string>> FetchPlainTextBody(ImapMessagesFetcher fetcher, IMessageSummary summary, CancellationToken token)
    {
        if (summary.TextBody == null)
        {
            return TplPrimitives.runAsTask<FSharpOption<string>>(EmptyPlainTextStep.Instance);
        }
        return TplPrimitives.runAsTask<FSharpOption<string>>(new FetchPlainBodyStep(fetcher, summary, token));
    }

    /// <summary>
    /// Works like ReadPlainText for the HTML part: the entity must be a TextPart, and its text
    /// comes back as Some in a completed Ply.
    /// </summary>
    internal static Ply<FSharpOption<string>> ReadHtmlText(MimeEntity entity)
    {
        string text = ((TextPart)entity).Text;
        return new Ply<FSharpOption<string>>(FSharpOption<string>.Some(text));
    }

    /// <summary>
    /// HTML counterpart of FetchPlainTextBody. A null HtmlBody gives a task that completes with
    /// None through the shared EmptyHtmlTextStep; otherwise a FetchHtmlBodyStep is run with the
    /// fetcher, summary and token.
    /// </summary>
    internal static Task<FSharpOption<string>> FetchHtmlBody(ImapMessagesFetcher fetcher, IMessageSummary summary, CancellationToken token)
    {
        if (summary.HtmlBody == null)
        {
            return TplPrimitives.runAsTask<FSharpOption<string>>(EmptyHtmlTextStep.Instance);
        }
        return TplPrimitives.runAsTask<FSharpOption<string>>(new FetchHtmlBodyStep(fetcher, summary, token));
    }

    /// <summary>
    /// Drops the summary from an optional (summary, message) pair and keeps absence as it is:
    /// Some((s, m)) becomes Some(m), and None, stored by F# as null, stays None. The null test is
    /// the None check, so option.Value is read only when a value exists.
    /// </summary>
    internal static Ply<FSharpOption<FetchedMessage>> ExtractRecord(FSharpOption<Tuple<IMessageSummary, FetchedMessage>> option)
    {
        FSharpOption<FetchedMessage> result;
        if (option != null)
        {
            var some = option.Value;
            result = FSharpOption<FetchedMessage>.Some(some.Item2);
        }
        else
        {
            result = null;
        }
        return new Ply<FSharpOption<FetchedMessage>>(result);
    }

    /// <summary>
    /// Packs a message and its name array into one tuple, returned as Some in a completed Ply; the
    /// array is stored as given, even when null or empty.
    /// </summary>
    internal static Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> PairRecordWithNames(FetchedMessage message, string[] names)
    {
        Tuple<FetchedMessage, string[]> pair = new Tuple<FetchedMessage, string[]>(message, names);
        return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(FSharpOption<Tuple<FetchedMessage, string[]>>.Some(pair));
    }

    /// <summary>
    /// Runs a ProcessUidsWithFallbackStep for the given UIDs under TplPrimitives.tryWith with
    /// IgnoreErrorHandler. Any exception the step raises is caught, and the result becomes the
    /// completed unit Ply instead of a fault, so callers cannot tell from the result whether
    /// processing succeeded.
    /// </summary>
    internal static Ply<Unit> ProcessUidsSafely(ImapMessagesFetcher fetcher, UniqueId[] uids, AfterFetchContext context, CancellationToken token, FolderAccess access)
    {
        return TplPrimitives.tryWith<Unit>(new ProcessUidsWithFallbackStep(fetcher, uids, context, token), IgnoreErrorHandler.Instance);
    }

    [Serializable]
    internal sealed partial class ProcessUidsStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Holds a fetcher, a UID array and a cancellation token, each set once by the constructor,
        /// as state for a unit-to-Ply step that produces unit.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId[] Uids;
        public CancellationToken Token;

        /// <summary>
        /// DebuggerNonUserCode marks the constructor as non-user code, so Just My Code stepping
        /// skips it; every step constructor here carries the same attribute.
        /// </summary>
        [DebuggerNonUserCode]
        internal ProcessUidsStep(ImapMessagesFetcher folder, UniqueId[] uids, CancellationToken token)
        {
            Folder = folder;
            Uids = uids;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class ReadBodyPartStep : FSharpFunc<Unit, Ply<FSharpOption<string>>>
    {
        /// <summary>
        /// Holds the awaiter of a pending MimeEntity task. DebuggerBrowsable Never hides the field
        /// from debugger variable windows, as it does on every awaiter field in this class.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<MimeEntity> Awaiter;

        [DebuggerNonUserCode]
        internal ReadBodyPartStep(TaskAwaiter<MimeEntity> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FetchSingleMessageStep : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
    {
        /// <summary>
        /// Holds the fetcher, a single UID and the token as state for a step that yields an
        /// optional FetchedMessage.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId Uid;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal FetchSingleMessageStep(ImapMessagesFetcher folder, UniqueId uid, CancellationToken token)
        {
            Folder = folder;
            Uid = uid;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class ProcessUidsWithFallbackStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// State of the step that ProcessUidsSafely runs under tryWith: the fetcher, UID array,
        /// after-fetch context and token, as passed to ProcessUidsSafely.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId[] Uids;
        public AfterFetchContext Access;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal ProcessUidsWithFallbackStep(ImapMessagesFetcher folder, UniqueId[] uids, AfterFetchContext access, CancellationToken token)
        {
            Folder = folder;
            Uids = uids;
            Access = access;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class ListMessagesStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>>
    {
        /// <summary>
        /// Pairs a fetcher and token with the awaiter of a pending list of message summaries; the
        /// step yields an optional summary-and-message pair.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<IList<IMessageSummary>> Awaiter;

        [DebuggerNonUserCode]
        internal ListMessagesStep(ImapMessagesFetcher folder, CancellationToken token, TaskAwaiter<IList<IMessageSummary>> awaiter)
        {
            Folder = folder;
            Token = token;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ReadEntityTextStep : FSharpFunc<Unit, Ply<FSharpOption<string>>>
    {
        /// <summary>
        /// Holds the awaiter of a pending MimeEntity task, for a step whose result is an optional
        /// string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<MimeEntity> Awaiter;

        [DebuggerNonUserCode]
        internal ReadEntityTextStep(TaskAwaiter<MimeEntity> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ResolveNamesStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
    {
        /// <summary>
        /// Holds the awaiter of a pending optional message-and-names pair, the same type the step
        /// itself returns inside its Ply.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> Awaiter;

        [DebuggerNonUserCode]
        internal ResolveNamesStep(TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ProcessUidsAccessStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Carries the same four values as ProcessUidsWithFallbackStep, for another step that
        /// produces unit.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId[] Uids;
        public AfterFetchContext Access;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal ProcessUidsAccessStep(ImapMessagesFetcher folder, UniqueId[] uids, AfterFetchContext access, CancellationToken token)
        {
            Folder = folder;
            Uids = uids;
            Access = access;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class FetchUidSummaryStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>>
    {
        /// <summary>
        /// Holds the fetcher, one UID and the token, for a step that yields an optional
        /// summary-and-message pair.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId Uid;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal FetchUidSummaryStep(ImapMessagesFetcher folder, UniqueId uid, CancellationToken token)
        {
            Folder = folder;
            Uid = uid;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class FetchHtmlBodyStep : FSharpFunc<Unit, Ply<FSharpOption<string>>>
    {
        /// <summary>
        /// Built by FetchHtmlBody only after the summary's HtmlBody was found non-null; it holds
        /// the fetcher, that summary and the token.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public IMessageSummary Summary;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal FetchHtmlBodyStep(ImapMessagesFetcher folder, IMessageSummary summary, CancellationToken token)
        {
            Folder = folder;
            Summary = summary;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class ResolveRecordNamesStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
    {
        /// <summary>
        /// Keeps an already obtained message next to the awaiter of a pending string array, the
        /// same two parts PairRecordWithNames joins into one tuple.
        /// </summary>
        public FetchedMessage Record;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<string[]> Awaiter;

        [DebuggerNonUserCode]
        internal ResolveRecordNamesStep(FetchedMessage record, TaskAwaiter<string[]> awaiter)
        {
            Record = record;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ExistsAwaitStep : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Holds the awaiter of a pending bool task, for a step whose result is a bool.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<bool> Awaiter;

        [DebuggerNonUserCode]
        internal ExistsAwaitStep(TaskAwaiter<bool> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class VoidAwaitStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Holds the awaiter of a task with no result, for a step that produces unit.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal VoidAwaitStep(TaskAwaiter awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ResolveSenderStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>>
    {
        /// <summary>
        /// Carries a summary and its address list, together with the fetcher, the token and the
        /// awaiter of a pending optional string.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public CancellationToken Token;
        public IMessageSummary Summary;
        public InternetAddressList Addresses;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<string>> Awaiter;

        [DebuggerNonUserCode]
        internal ResolveSenderStep(ImapMessagesFetcher folder, CancellationToken token, IMessageSummary summary, InternetAddressList addresses, TaskAwaiter<FSharpOption<string>> awaiter)
        {
            Folder = folder;
            Token = token;
            Summary = summary;
            Addresses = addresses;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Stateless step used by FetchPlainTextBody when the summary has no plain-text part.
    /// </summary>
    [Serializable]
    internal sealed class EmptyPlainTextStep : FSharpFunc<Unit, Ply<FSharpOption<string>>>
    {
        [DebuggerNonUserCode]
        internal EmptyPlainTextStep()
        {
        }

        /// <summary>
        /// One shared instance serves every call, which works because the step keeps no fields.
        /// </summary>
        internal static readonly EmptyPlainTextStep Instance = new EmptyPlainTextStep();

        /// <summary>
        /// Ignores its unit argument and returns a completed Ply holding null, which is None for an
        /// FSharpOption.
        /// </summary>
        public override Ply<FSharpOption<string>> Invoke(Unit unit)
        {
            return new Ply<FSharpOption<string>>(null);
        }
    }

    [Serializable]
    internal sealed partial class FindMessageStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
    {
        /// <summary>
        /// Holds the fetcher, UID, name, enabled flag and token, for a step that yields an optional
        /// message-and-names pair.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId Uid;
        public string Name;
        public bool IsEnabled;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal FindMessageStep(ImapMessagesFetcher folder, UniqueId uid, string name, bool isEnabled, CancellationToken token)
        {
            Folder = folder;
            Uid = uid;
            Name = name;
            IsEnabled = isEnabled;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class ReadFolderAccessStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Carries the same four values as ProcessUidsAccessStep plus the awaiter of a pending
        /// FolderAccess task.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId[] Uids;
        public AfterFetchContext Access;
        public CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FolderAccess> Awaiter;

        [DebuggerNonUserCode]
        internal ReadFolderAccessStep(ImapMessagesFetcher folder, UniqueId[] uids, AfterFetchContext access, CancellationToken token, TaskAwaiter<FolderAccess> awaiter)
        {
            Folder = folder;
            Uids = uids;
            Access = access;
            Token = token;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class ResolveSenderAwaitStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>>
    {
        /// <summary>
        /// Holds a summary, its address list and an already known optional name, together with the
        /// awaiter of another pending optional string.
        /// </summary>
        public IMessageSummary Summary;
        public InternetAddressList Addresses;
        public FSharpOption<string> Name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<string>> Awaiter;

        [DebuggerNonUserCode]
        internal ResolveSenderAwaitStep(IMessageSummary summary, InternetAddressList addresses, FSharpOption<string> name, TaskAwaiter<FSharpOption<string>> awaiter)
        {
            Summary = summary;
            Addresses = addresses;
            Name = name;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FetchPlainBodyStep : FSharpFunc<Unit, Ply<FSharpOption<string>>>
    {
        /// <summary>
        /// Built by FetchPlainTextBody only after TextBody was found non-null; it holds the
        /// fetcher, that summary and the token.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public IMessageSummary Summary;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal FetchPlainBodyStep(ImapMessagesFetcher folder, IMessageSummary summary, CancellationToken token)
        {
            Folder = folder;
            Summary = summary;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class FindByNameStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
    {
        /// <summary>
        /// Holds the name, enabled flag, fetcher and token with the awaiter of a pending optional
        /// summary-and-message pair, while the step's own result is an optional message-and-names
        /// pair.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public string Name;
        public bool IsEnabled;
        public CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> Awaiter;

        [DebuggerNonUserCode]
        internal FindByNameStep(ImapMessagesFetcher folder, string name, bool isEnabled, CancellationToken token, TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> awaiter)
        {
            Folder = folder;
            Name = name;
            IsEnabled = isEnabled;
            Token = token;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Error handler for tryWith that accepts any Exception.
    /// </summary>
    [Serializable]
    internal sealed class IgnoreErrorHandler : FSharpFunc<Exception, Ply<Unit>>
    {
        [DebuggerNonUserCode]
        internal IgnoreErrorHandler()
        {
        }

        /// <summary>
        /// A single shared instance is enough, since the handler keeps no state.
        /// </summary>
        internal static readonly IgnoreErrorHandler Instance = new IgnoreErrorHandler();

        /// <summary>
        /// Discards the exception and returns TplPrimitives.zero, the completed unit Ply, so the
        /// caught failure is reported nowhere.
        /// </summary>
        public override Ply<Unit> Invoke(Exception error)
        {
            return TplPrimitives.zero;
        }
    }

    [Serializable]
    internal sealed partial class CompleteTaskStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Holds the awaiter of a task with no result, for a step that produces unit.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal CompleteTaskStep(TaskAwaiter awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Stateless step whose result is an absent message-and-names pair.
    /// </summary>
    [Serializable]
    internal sealed class EmptyNamesStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
    {
        [DebuggerNonUserCode]
        internal EmptyNamesStep()
        {
        }

        /// <summary>
        /// Shared because nothing per call needs to be stored.
        /// </summary>
        internal static readonly EmptyNamesStep Instance = new EmptyNamesStep();

        /// <summary>
        /// Returns a completed Ply holding null, which is None, without using its argument.
        /// </summary>
        public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unit)
        {
            return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(null);
        }
    }

    [Serializable]
    internal sealed partial class AwaitMessageRecordStep : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
    {
        /// <summary>
        /// Holds the awaiter of a pending optional summary-and-message pair, for a step that yields
        /// only an optional message, the same narrowing ExtractRecord performs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitMessageRecordStep(TaskAwaiter<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class CheckUidStep : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Holds the fetcher, UID, enabled flag and token, for a step that yields a bool.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId Uid;
        public bool IsEnabled;
        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal CheckUidStep(ImapMessagesFetcher folder, UniqueId uid, bool isEnabled, CancellationToken token)
        {
            Folder = folder;
            Uid = uid;
            IsEnabled = isEnabled;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class ClearUidsStep : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Holds the fetcher, UID array and token, plus the awaiter of a task with no result.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public UniqueId[] Uids;
        public CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal ClearUidsStep(ImapMessagesFetcher folder, UniqueId[] uids, CancellationToken token, TaskAwaiter awaiter)
        {
            Folder = folder;
            Uids = uids;
            Token = token;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FindAndResolveStep : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
    {
        /// <summary>
        /// Carries a summary and message already obtained, together with the name, flag, fetcher
        /// and token, for a step that yields an optional message-and-names pair.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public string Name;
        public bool IsEnabled;
        public CancellationToken Token;
        public IMessageSummary Summary;
        public FetchedMessage Record;

        [DebuggerNonUserCode]
        internal FindAndResolveStep(ImapMessagesFetcher folder, string name, bool isEnabled, CancellationToken token, IMessageSummary summary, FetchedMessage record)
        {
            Folder = folder;
            Name = name;
            IsEnabled = isEnabled;
            Token = token;
            Summary = summary;
            Record = record;
        }
    }

    /// <summary>
    /// Stateless step whose shared instance FetchHtmlBody runs when the summary has no HTML part.
    /// </summary>
    [Serializable]
    internal sealed class EmptyHtmlTextStep : FSharpFunc<Unit, Ply<FSharpOption<string>>>
    {
        [DebuggerNonUserCode]
        internal EmptyHtmlTextStep()
        {
        }

        internal static readonly EmptyHtmlTextStep Instance = new EmptyHtmlTextStep();

        /// <summary>
        /// Returns a completed Ply holding null, which is None, and ignores the unit argument.
        /// </summary>
        public override Ply<FSharpOption<string>> Invoke(Unit unit)
        {
            return new Ply<FSharpOption<string>>(null);
        }
    }

    [Serializable]
    internal sealed partial class ListAwaitStep : FSharpFunc<Unit, Ply<bool>>
    {
        /// <summary>
        /// Holds the fetcher, enabled flag and token with the awaiter of a pending list of message
        /// summaries, for a step that yields a bool.
        /// </summary>
        public ImapMessagesFetcher Folder;
        public bool IsEnabled;
        public CancellationToken Token;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<IList<IMessageSummary>> Awaiter;

        [DebuggerNonUserCode]
        internal ListAwaitStep(ImapMessagesFetcher folder, bool isEnabled, CancellationToken token, TaskAwaiter<IList<IMessageSummary>> awaiter)
        {
            Folder = folder;
            IsEnabled = isEnabled;
            Token = token;
            Awaiter = awaiter;
        }
    }
}
