/*
 * Retrieves mail over IMAP with MailKit and turns it into FetchedMessage records and attachment
 * files on disk. Each asynchronous operation is a chain of F# function objects that the Ply
 * library's TplPrimitives run as tasks. Each step class carries its captured arguments, and any
 * pending TaskAwaiter, forward to the next step. EmailFetcher is the entry point: CreateAsync
 * starts the CreateFetcher steps, BuildSearchQuery folds the options into one SearchQuery, and its
 * interface methods fetch summaries, single messages, messages with stored attachments, and
 * after-fetch actions. All steps reach the fetcher's shared client and imapFolder. An IMAP command
 * error on a still-connected client yields None for that message, while cancellation passes
 * through.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;


namespace Morph.Engine.Email.Imap
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Fetcher
    {
        /// <summary>
        /// Builds one stage of the query pipeline in BuildSearchQuery. Given a query, the stage
        /// returns it unchanged, or ANDs it with a second query. The factory is invoked only when
        /// condition is true. A factory can therefore read an option's Value that would be null
        /// whenever the condition is false; SenderQuery and SubjectQuery rely on this.
        /// </summary>
        internal static FSharpFunc<SearchQuery, SearchQuery> andIf(bool condition, FSharpFunc<Unit, SearchQuery> secondQueryFactory)
        {
            return new AndIfQuery(condition, secondQueryFactory);
        }
        /// <summary>
        /// Wraps a TakeLatest step and exposes its result as a Task of a UniqueId list. The step
        /// captures the fetcher, the token, the ids the server search returned and
        /// numberOfMessages. The fetcher is passed along so later steps (TakeLatestDone,
        /// LatestByDate, LatestUniqueId) can work with summaries of those ids rather than bare ids.
        /// </summary>
        internal static Task<IList<UniqueId>> takeLatestMessagesAsync(EmailFetcher fetcher, CancellationToken cToken, IList<UniqueId> allMatchingIds, int numberOfMessages)
        {
            return TplPrimitives.runAsTask<IList<UniqueId>>(new TakeLatest(fetcher, cToken, allMatchingIds, numberOfMessages));
        }
        /// <summary>
        /// Counterpart of takeLatestMessagesAsync that works in hours. TakeLastHours captures the
        /// search result ids and numberOfHours. TakeLastHoursDone, NewerThan, HoursByDate and
        /// HoursUniqueId work with the summaries of those ids.
        /// </summary>
        internal static Task<IList<UniqueId>> takeMessagesOfLastHoursAsync(EmailFetcher fetcher, CancellationToken cToken, IList<UniqueId> allMatchingIds, int numberOfHours)
        {
            return TplPrimitives.runAsTask<IList<UniqueId>>(new TakeLastHours(fetcher, cToken, allMatchingIds, numberOfHours));
        }
        /// <summary>
        /// MailKit leaves TextBody null when the summary's body structure has no plain-text part.
        /// In that case the shared NoTextBody step completes with None, and nothing reads the
        /// fetcher or the token. Otherwise a FetchTextBody step is built with the fetcher, summary
        /// and token.
        /// </summary>
        internal static Task<FSharpOption<string>> fetchTextBodyAsync(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token)
        {
            if (summary.TextBody != null)
            {
                return TplPrimitives.runAsTask<FSharpOption<string>>(new FetchTextBody(fetcher, summary, token));
            }
            else
            {
                return TplPrimitives.runAsTask<FSharpOption<string>>(NoTextBody.Instance);
            }
        }
        /// <summary>
        /// Same split as fetchTextBodyAsync for the HTML part. A null HtmlBody gives None from the
        /// shared NoHtmlBody step. Otherwise a FetchHtmlBody step carries the fetcher, summary and
        /// token.
        /// </summary>
        internal static Task<FSharpOption<string>> fetchHtmlBodyAsync(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token)
        {
            if (summary.HtmlBody != null)
            {
                return TplPrimitives.runAsTask<FSharpOption<string>>(new FetchHtmlBody(fetcher, summary, token));
            }
            else
            {
                return TplPrimitives.runAsTask<FSharpOption<string>>(NoHtmlBody.Instance);
            }
        }
        /// <summary>
        /// Turns a downloaded body entity into Some of its decoded text, which TextPart.Text
        /// produces from the part's charset and transfer encoding. The cast requires a MimeKit
        /// TextPart, so any other entity type raises InvalidCastException here. The result is an
        /// already finished Ply, so a step can return it directly without awaiting.
        /// </summary>
        internal static Ply<FSharpOption<string>> textBodyOf(MimeEntity entity)
        {
            MimeKit.TextPart textPart = (MimeKit.TextPart)entity;
            var body = textPart.Text;
            return new Ply<FSharpOption<string>>(FSharpOption<string>.Some(body));
        }
        /// <summary>
        /// Same conversion as textBodyOf, kept under its own name for the HTML part. The markup is
        /// returned as it stands: Text decodes the part but does not strip tags.
        /// </summary>
        internal static Ply<FSharpOption<string>> htmlBodyOf(MimeEntity entity)
        {
            MimeKit.TextPart textPart = (MimeKit.TextPart)entity;
            var body = textPart.Text;
            return new Ply<FSharpOption<string>>(FSharpOption<string>.Some(body));
        }
        /// <summary>
        /// Assembles a FetchedMessage from the summary's envelope and the bodies fetched earlier,
        /// and returns Some in every case. None results for a message come from FetchMessageError,
        /// not from here. Each field becomes None when its source is absent, so a summary with a
        /// sparse envelope still produces a record.
        /// </summary>
        internal static Ply<FSharpOption<FetchedMessage>> buildFetchedMessage(IMessageSummary summary, InternetAddressList otherRecipients, FSharpOption<string> textBody, FSharpOption<string> htmlBody)
        {
            // The From list is optional in the envelope. OfObj turns a null list into None. A
            // present list is rendered by AddressListToString as one string of all its mailboxes.
            FSharpOption<string> email = OptionModule.Map<InternetAddressList, string>((FSharpFunc<InternetAddressList, string>)AddressListToString.Instance, OptionModule.OfObj<InternetAddressList>(summary.Envelope.From));
            FSharpOption<string> to;
            // To is tested by count rather than with OfObj, so an empty To list gives None rather
            // than an empty string.
            if (summary.Envelope.To.Count > 0)
            {
                to = FSharpOption<string>.Some(((object)summary.Envelope.To).ToString());
            }
            else
            {
                to = null;
            }
            FSharpOption<string> cc;
            // The caller supplies otherRecipients, and it becomes the cc value. An empty list
            // gives None, matching how To is treated.
            if (otherRecipients.Count > 0)
            {
                cc = FSharpOption<string>.Some(((object)otherRecipients).ToString());
            }
            else
            {
                cc = null;
            }
            // InternalDate is the server's arrival time as a nullable DateTimeOffset. A missing
            // value gives None. A present one passes through ToLocalDateTime, so the stored
            // DateTime is in the host's time zone and no longer carries an offset.
            FSharpOption<DateTime> messageDate = OptionModule.Map<DateTimeOffset, DateTime>((FSharpFunc<DateTimeOffset, DateTime>)ToLocalDateTime.Instance, OptionModule.OfNullable<DateTimeOffset>(summary.InternalDate));
            // A null subject gives None. For any other subject, StringToString returns the same
            // text.
            FSharpOption<string> subject = OptionModule.Map<string, string>((FSharpFunc<string, string>)StringToString.Instance, OptionModule.OfObj<string>(summary.Envelope.Subject));
            FSharpOption<string> body = textBody;
            FSharpOption<string> bodyHtml = htmlBody;
            FSharpOption<string> uniqueId;
            // A UniqueId whose id is 0 is not valid in MailKit. Such an id gives None instead of
            // the text of a meaningless id, so consumers never see "0" as a message id.
            if (summary.UniqueId.IsValid)
            {
                uniqueId = FSharpOption<string>.Some(summary.UniqueId.ToString());
            }
            else
            {
                uniqueId = null;
            }
            // Size is a nullable uint, and SizeToDecimal converts it exactly; for example 48213
            // bytes becomes 48213m, and no size gives None. The nine arguments are positional, so
            // this order must match FetchedMessage's constructor.
            var fetchedMessage = new FetchedMessage(email, to, cc, messageDate, subject, body, bodyHtml, uniqueId, OptionModule.Map<uint, decimal>((FSharpFunc<uint, decimal>)SizeToDecimal.Instance, OptionModule.OfNullable<uint>(summary.Size)));
            return new Ply<FSharpOption<FetchedMessage>>(FSharpOption<FetchedMessage>.Some(fetchedMessage));
        }
        /// <summary>
        /// Picks the on-disk name for one attachment entity, sanitizes it with plainFileName, and
        /// passes it through deduplicate. The returned string is therefore ready to be joined to
        /// the destination folder. Embedded messages and ordinary parts take their names from
        /// different headers. When no name exists, a new GUID string is used, so two calls for the
        /// same nameless part return different names.
        /// </summary>
        internal static string attachmentFileName(FSharpFunc<string, string> deduplicate, MimeEntity entity)
        {
            string fileName;
            // MessagePart (an attached message) is a MimeEntity but not a MimePart, so it needs
            // its own naming rules: the disposition file name first, then the Content-Type name.
            if ((entity as MessagePart) != null)
            {
                if (entity.ContentDisposition != null && !string.IsNullOrEmpty(entity.ContentDisposition.FileName))
                {
                    fileName = entity.ContentDisposition.FileName;
                }
                else if (entity.ContentType != null && !string.IsNullOrEmpty(entity.ContentType.Name))
                {
                    // A Content-Type name without a disposition file name gets a GUID and an
                    // underscore in front. For example, the name "notes.eml" becomes
                    // "<guid>_notes.eml", which keeps the extension and avoids collisions.
                    fileName = string.Concat(Guid.NewGuid().ToString(), "_", entity.ContentType.Name);
                }
                else
                {
                    fileName = Guid.NewGuid().ToString();
                }
            }
            else
            {
                var part = entity as MimeKit.MimePart;
                if (part != null)
                {
                    // MimePart.FileName reads the Content-Disposition filename and falls back to
                    // the Content-Type name. When both are empty or missing, the name is a bare
                    // GUID with no extension.
                    fileName = string.IsNullOrEmpty(part.FileName) ? Guid.NewGuid().ToString() : part.FileName;
                }
                else
                {
                    // Any other entity kind, such as a Multipart container, has no name here.
                    // Helper.systemfail is called with this message instead.
                    fileName = Helper.systemfail<string>("Not valid MIME entity");
                }
            }
            // Sanitizing happens before deduplicate. Two names that differ only in invalid
            // characters, such as "a/b.txt" and "a_b.txt", therefore reach deduplicate as the same
            // string and are told apart there.
            return deduplicate.Invoke(plainFileName(fileName));
        }
        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports for the current
        /// platform with '_', so "a/b.txt" becomes "a_b.txt". The set depends on the host; Windows
        /// also rejects characters such as ':' and '?'. The same attachment can therefore be saved
        /// under different names on different operating systems.
        /// </summary>
        private static string plainFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var result = new string(name.Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray());
            // A name made only of dots and spaces, or an empty one, cannot be used as a plain file
            // name, because "." and ".." name directories. Such a name is replaced by a fresh
            // GUID; for example, ".." trims to "" and a GUID comes back.
            if (result.Trim('.', ' ').Length == 0)
            {
                return Guid.NewGuid().ToString();
            }
            return result;
        }
        /// <summary>
        /// Runs FetchBodyParts as a task. The result is Some array of entity/name pairs, or None
        /// when an IMAP command fails while the connection stays up (see FetchBodyPartsError). The
        /// deduplicate function travels down through FetchAttachmentTask to each FetchAttachment
        /// step, so every part's name goes through the same function.
        /// </summary>
        internal static Task<FSharpOption<Tuple<MimeEntity, string>[]>> fetchBodyPartsAsync(EmailFetcher fetcher, FSharpFunc<string, string> deduplicate, IMessageSummary summary, CancellationToken token)
        {
            return TplPrimitives.runAsTask<FSharpOption<Tuple<MimeEntity, string>[]>>(new FetchBodyParts(fetcher, deduplicate, summary, token));
        }
        /// <summary>
        /// Treats a part as an image when its Content-Type media type is exactly "image" (ordinal,
        /// case-sensitive). It also counts when the lower-cased extension of fileName is in
        /// CtfeValues.imageExtensions. Path.GetExtension includes the dot, so ".PNG" is looked up
        /// as ".png". Either test alone is enough, and the null check lets parts without a
        /// Content-Type fall through to the extension test.
        /// </summary>
        internal static bool isImage(MimeEntity entity, string fileName)
        {
            return (entity.ContentType != null && string.Equals(entity.ContentType.MediaType, "image")) || SetModule.Contains<string>(Path.GetExtension(fileName).ToLower(), CtfeValues.imageExtensions);
        }
        /// <summary>
        /// Runs StoreAttachment as a task for one part. The summary is not needed to write the
        /// file; it is kept so that a failure can be reported with the message's subject.
        /// </summary>
        internal static Task<string> storeAttachmentAsync(IMessageSummary summary, string destinationFolder, CancellationToken cToken, MimeEntity entity, string fileName)
        {
            return TplPrimitives.runAsTask<string>(new StoreAttachment(summary, destinationFolder, cToken, entity, fileName));
        }
        /// <summary>
        /// Runs StoreAttachments for one message's downloaded parts. The captured fetchImages flag
        /// is the input ShouldStorePart needs. StoreAttachmentsDone holds the message beside an
        /// awaiter of a string array, which is the shape withAttachments takes.
        /// </summary>
        internal static Task<FSharpOption<Tuple<FetchedMessage, string[]>>> storeAttachmentsAsync(IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken cToken, FetchedMessage fetchedMessage, Tuple<MimeEntity, string>[] fetchedBodyParts)
        {
            return TplPrimitives.runAsTask<FSharpOption<Tuple<FetchedMessage, string[]>>>(new StoreAttachments(summary, destinationFolder, fetchImages, cToken, fetchedMessage, fetchedBodyParts));
        }
        /// <summary>
        /// Pairs the message with the strings from the storing steps and wraps them in Some. It
        /// never produces None; absent results come from NoStoredMessage or the error handlers.
        /// </summary>
        internal static Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> withAttachments(FetchedMessage fetchedMessage, string[] attachmentsInfo)
        {
            var some = new Tuple<FetchedMessage, string[]>(fetchedMessage, attachmentsInfo);
            return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(FSharpOption<Tuple<FetchedMessage, string[]>>.Some(some));
        }
        /// <summary>
        /// Runs AfterFetchActions for the found uids and hands any exception to IgnoreError. A
        /// failure in the post-fetch actions therefore leaves the caller with a completed unit and
        /// the fetched results untouched. IgnoreError does not inspect the exception type, so
        /// cancellation inside these actions is swallowed too.
        /// </summary>
        internal static Ply<Unit> applyAfterFetchActions(EmailFetcher fetcher, FetchEmailOptions options, CancellationToken token, UniqueId[] foundUids, FolderAccess folderAccess)
        {
            return TplPrimitives.tryWith<Unit>((FSharpFunc<Unit, Ply<Unit>>)new AfterFetchActions(fetcher, options, token, foundUids), (FSharpFunc<Exception, Ply<Unit>>)IgnoreError.Instance);
        }
        [Serializable]
        internal sealed class CreateFetcher : FSharpFunc<Unit, Ply<EmailFetcher>>
        {
            public EmailDataConnector connector;
            public FetchEmailOptions options;
            public CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CreateFetcher(EmailDataConnector connector, FetchEmailOptions options, CancellationToken cancellationToken)
            {
                this.connector = connector;
                this.options = options;
                this.cancellationToken = cancellationToken;
            }
            /// <summary>
            /// A null connector raises ArgumentNullException from inside the step, before any
            /// connection is attempted. Otherwise zero is an already finished unit, and combine
            /// runs it and then continues with CreateFetcherConnect.
            /// </summary>
            public override Ply<EmailFetcher> Invoke(Unit unit)
            {
                Ply<Unit> verify;
                if (this.connector != null)
                {
                    verify = TplPrimitives.zero;
                }
                else
                {
                    throw new ArgumentNullException("Email connection parameters are not set properly");
                }
                return TplPrimitives.combine<EmailFetcher>(verify, (FSharpFunc<Unit, Ply<EmailFetcher>>)new CreateFetcherConnect(connector, options, cancellationToken));
            }
        }
        [Serializable]
        internal sealed class CreateFetcherConnect : FSharpFunc<Unit, Ply<EmailFetcher>>
        {
            public EmailDataConnector connector;
            public FetchEmailOptions options;
            public CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CreateFetcherConnect(EmailDataConnector connector, FetchEmailOptions options, CancellationToken cancellationToken)
            {
                this.connector = connector;
                this.options = options;
                this.cancellationToken = cancellationToken;
            }
        }
        [Serializable]
        internal sealed class CreateFetcherAfterConnect : FSharpFunc<Unit, Ply<EmailFetcher>>
        {
            public FetchEmailOptions options;
            public CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<ImapClient> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CreateFetcherAfterConnect(FetchEmailOptions options, CancellationToken cancellationToken, System.Runtime.CompilerServices.TaskAwaiter<ImapClient> awt)
            {
                this.options = options;
                this.cancellationToken = cancellationToken;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class CreateFetcherAfterOpen : FSharpFunc<Unit, Ply<EmailFetcher>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public ImapClient client;
            public IMailFolder folder;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FolderAccess> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CreateFetcherAfterOpen(ImapClient client, IMailFolder folder, System.Runtime.CompilerServices.TaskAwaiter<FolderAccess> awt)
            {
                this.client = client;
                this.folder = folder;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class DeliveredAfterQuery : FSharpFunc<Unit, SearchQuery>
        {
            public FetchEmailOptions options;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DeliveredAfterQuery(FetchEmailOptions options)
            {
                this.options = options;
            }
            public override SearchQuery Invoke(Unit _unit)
            {
                // DeliveredAfter searches on the server's internal arrival date. In IMAP search
                // that comparison has day granularity, so messages from earlier in the cutoff day
                // are not matched by time of day.
                return SearchQuery.DeliveredAfter(CtfeValues.sinceDate(options.Messages));
            }
        }
        [Serializable]
        internal sealed class SenderQuery : FSharpFunc<Unit, SearchQuery>
        {
            public FetchEmailOptions options;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SenderQuery(FetchEmailOptions options)
            {
                this.options = options;
            }
            public override SearchQuery Invoke(Unit _unit)
            {
                // FromContains asks the server for messages whose From header contains the text
                // anywhere. The matching is done by the server, not locally.
                return SearchQuery.FromContains(options.SenderSearch.Value);
            }
        }
        [Serializable]
        internal sealed class SubjectQuery : FSharpFunc<Unit, SearchQuery>
        {
            public FetchEmailOptions options;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SubjectQuery(FetchEmailOptions options)
            {
                this.options = options;
            }
            public override SearchQuery Invoke(Unit _unit)
            {
                // SubjectContains is a server-side substring match on the Subject header.
                return SearchQuery.SubjectContains(options.SubjectSearch.Value);
            }
        }
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal sealed class EmailFetcher : IEmailFetcher<IMessageSummary>
        {
            internal IMailFolder imapFolder;
            /// <summary>
            /// The connected IMAP client. FetchMessageError and FetchBodyPartsError read its
            /// IsConnected to decide between skipping a message and failing. Dispose disconnects
            /// and releases it.
            /// </summary>
            internal ImapClient client;
            [CompilationArgumentCounts(new int[]{ 1, 1, 1 })]
            internal static Task<EmailFetcher> CreateAsync(EmailDataConnector connector, FetchEmailOptions options, CancellationToken cancellationToken)
            {
                return TplPrimitives.runAsTask<EmailFetcher>(new CreateFetcher(connector, options, cancellationToken));
            }
            /// <summary>
            /// Starts from NotSeen or All and ANDs in the optional filters in a fixed order:
            /// arrival date, sender, subject. For example, Unseen in Latest mode with Messages 20
            /// and a sender filter gives And(And(NotSeen, DeliveredAfter(sinceDate(20))),
            /// FromContains(sender)). With no filters set and Unseen false, the result is just All.
            /// </summary>
            internal static SearchQuery BuildSearchQuery(FetchEmailOptions options)
            {
                SearchQuery search;
                if (options.Unseen)
                {
                    search = SearchQuery.NotSeen;
                }
                else
                {
                    search = SearchQuery.All;
                }
                var inbox = search;
                // The date filter applies only in Latest mode with a positive Messages count. A
                // count of zero or below searches with no date bound.
                var inboxQ = Fetcher.andIf(options.Mode == FetchEmailMode.Latest && options.Messages > 0, new DeliveredAfterQuery(options)).Invoke(inbox);
                // SenderSearch and SubjectSearch are F# options, so a null test here means None.
                // These tests are what keep SenderQuery and SubjectQuery from reading Value on
                // None.
                var inBoxQFrom = Fetcher.andIf(options.SenderSearch != null, new SenderQuery(options)).Invoke(inboxQ);
                return Fetcher.andIf(options.SubjectSearch != null, new SubjectQuery(options)).Invoke(inBoxQFrom);
            }
            [CompilationArgumentCounts(new int[]{ 1, 1 })]
            System.Threading.Tasks.Task<MailKit.IMessageSummary[]> IEmailFetcher<MailKit.IMessageSummary>.FetchMessageIdentitiesAsync(FetchEmailOptions options, CancellationToken token)
            {
                return TplPrimitives.runAsTask<IMessageSummary[]>(new FetchIdentities(this, options, token));
            }
            [CompilationArgumentCounts(new int[]{ 1, 1 })]
            System.Threading.Tasks.Task<FSharpOption<FetchedMessage>> IEmailFetcher<MailKit.IMessageSummary>.FetchMessageAsync(IMessageSummary summary, CancellationToken token)
            {
                return TplPrimitives.runAsTask<FSharpOption<FetchedMessage>>(new FetchMessage(this, summary, token));
            }
            [CompilationArgumentCounts(new int[]{ 1, 1, 1, 1 })]
            System.Threading.Tasks.Task<FSharpOption<Tuple<FetchedMessage, string[]>>> IEmailFetcher<MailKit.IMessageSummary>.FetchMessageAndStoreAttachmentsAsync(IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken token)
            {
                return TplPrimitives.runAsTask<FSharpOption<Tuple<FetchedMessage, string[]>>>(new FetchAndStore(this, summary, destinationFolder, fetchImages, token));
            }
            [CompilationArgumentCounts(new int[]{ 1, 1, 1 })]
            async System.Threading.Tasks.Task IEmailFetcher<MailKit.IMessageSummary>.AfterFetchAsync(IMessageSummary[] summaries, FetchEmailOptions options, CancellationToken token)
            {
                var func = new AfterFetch(this, summaries, options, token);
                await (TplPrimitives.run<Unit>(func));
            }
            /// <summary>
            /// Disconnects with quit set to true, which sends LOGOUT to the server before closing,
            /// and then disposes the client. The token is a default one that can never be
            /// cancelled, so disposal waits until the disconnect ends or fails on its own.
            /// </summary>
            void System.IDisposable.Dispose()
            {
                var token = new CancellationToken();
                this.client.Disconnect(true, token);
                this.client.Dispose();
            }
        }
        [Serializable]
        internal sealed class AfterFetch : FSharpFunc<Unit, Ply<Unit>>
        {
            public EmailFetcher fetcher;
            public IMessageSummary[] summaries;
            public FetchEmailOptions options;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetch(EmailFetcher fetcher, IMessageSummary[] summaries, FetchEmailOptions options, CancellationToken token)
            {
                this.fetcher = fetcher;
                this.summaries = summaries;
                this.options = options;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class AfterFetchFolderOpened : FSharpFunc<Unit, Ply<Unit>>
        {
            public EmailFetcher fetcher;
            public FetchEmailOptions options;
            public CancellationToken token;
            public UniqueId[] foundUids;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FolderAccess> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetchFolderOpened(EmailFetcher fetcher, FetchEmailOptions options, CancellationToken token, UniqueId[] foundUids, System.Runtime.CompilerServices.TaskAwaiter<FolderAccess> awt)
            {
                this.fetcher = fetcher;
                this.options = options;
                this.token = token;
                this.foundUids = foundUids;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class IgnoreError : FSharpFunc<Exception, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IgnoreError()
            {

            }
            internal static readonly IgnoreError Instance = new IgnoreError();
            public override Ply<Unit> Invoke(Exception x)
            {
                return TplPrimitives.zero;
            }
        }
        [Serializable]
        internal sealed class AfterFetchActions : FSharpFunc<Unit, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FetchEmailOptions options;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UniqueId[] foundUids;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetchActions(EmailFetcher fetcher, FetchEmailOptions options, CancellationToken token, UniqueId[] foundUids)
            {
                this.fetcher = fetcher;
                this.options = options;
                this.token = token;
                this.foundUids = foundUids;
            }
        }
        [Serializable]
        internal sealed class AfterFetchActionsAwait : FSharpFunc<Unit, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetchActionsAwait(System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class AfterFetchFlags : FSharpFunc<Unit, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UniqueId[] foundUids;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetchFlags(EmailFetcher fetcher, CancellationToken token, UniqueId[] foundUids)
            {
                this.fetcher = fetcher;
                this.token = token;
                this.foundUids = foundUids;
            }
        }
        [Serializable]
        internal sealed class AfterFetchFlagsAwait : FSharpFunc<Unit, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UniqueId[] foundUids;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetchFlagsAwait(EmailFetcher fetcher, CancellationToken token, UniqueId[] foundUids, System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.fetcher = fetcher;
                this.token = token;
                this.foundUids = foundUids;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class AfterFetchDone : FSharpFunc<Unit, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AfterFetchDone(System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchAndStore : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            public EmailFetcher @this;
            public IMessageSummary summary;
            public string destinationFolder;
            public bool fetchImages;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAndStore(EmailFetcher @this, IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken token)
            {
                this.@this = @this;
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.fetchImages = fetchImages;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class FetchAndStoreAfterMessage : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            public EmailFetcher @this;
            public IMessageSummary summary;
            public string destinationFolder;
            public bool fetchImages;
            public CancellationToken token;
            public FSharpFunc<string, string> deduplicate;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<FetchedMessage>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAndStoreAfterMessage(EmailFetcher @this, IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken token, FSharpFunc<string, string> deduplicate, System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<FetchedMessage>> awt)
            {
                this.@this = @this;
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.fetchImages = fetchImages;
                this.token = token;
                this.deduplicate = deduplicate;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchAndStoreDone : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAndStoreDone(System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchMessage : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
        {
            public EmailFetcher fetcher;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchMessage(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token)
            {
                this.fetcher = fetcher;
                this.summary = summary;
                this.token = token;
            }
            public override Ply<FSharpOption<FetchedMessage>> Invoke(Unit _unit)
            {
                // Runs FetchMessageBody under FetchMessageError. A server-side command error on a
                // live connection therefore becomes None for this message instead of a faulted
                // task.
                return TplPrimitives.tryWith<FSharpOption<FetchedMessage>>((FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>)new FetchMessageBody(fetcher, summary, token), (FSharpFunc<Exception, Ply<FSharpOption<FetchedMessage>>>)new FetchMessageError(fetcher));
            }
        }
        [Serializable]
        internal sealed class FetchMessageError : FSharpFunc<Exception, Ply<FSharpOption<FetchedMessage>>>
        {
            public EmailFetcher fetcher;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchMessageError(EmailFetcher fetcher)
            {
                this.fetcher = fetcher;
            }
            /// <summary>
            /// Returns None only for an ImapCommandException raised while the client is still
            /// connected. The server refused that one command but the session remains usable, so
            /// the caller can move on to the next message. A dropped connection, cancellation or
            /// any other exception is rethrown through ExceptionDispatchInfo, which keeps the
            /// original stack trace.
            /// </summary>
            public override Ply<FSharpOption<FetchedMessage>> Invoke(Exception ex)
            {
                bool match_13;
                if ((ex as ImapCommandException) != null)
                {
                    // The cast to IMailService reaches IsConnected on the client. The test reads
                    // the state at the moment the error is handled, not when the command was sent.
                    if (((IMailService)fetcher.client).IsConnected)
                    {
                        match_13 = true;
                    }
                    else
                    {
                        match_13 = false;
                    }
                }
                else
                {
                    match_13 = false;
                }
                if (match_13)
                {
                    return new Ply<FSharpOption<FetchedMessage>>((FSharpOption<FetchedMessage>)null);
                }
                else
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                    // Not reached, because Throw does not return. C# still requires a value on
                    // this path.
                    return default(Ply<FSharpOption<FetchedMessage>>);
                }
            }
        }
        [Serializable]
        internal sealed class FetchMessageBody : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
        {
            public EmailFetcher fetcher;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchMessageBody(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token)
            {
                this.fetcher = fetcher;
                this.summary = summary;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class FetchMessageAfterText : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
        {
            public EmailFetcher fetcher;
            public IMessageSummary summary;
            public CancellationToken token;
            public InternetAddressList otherRecipients;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<string>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchMessageAfterText(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token, InternetAddressList otherRecipients, System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<string>> awt)
            {
                this.fetcher = fetcher;
                this.summary = summary;
                this.token = token;
                this.otherRecipients = otherRecipients;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchMessageAfterHtml : FSharpFunc<Unit, Ply<FSharpOption<FetchedMessage>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public InternetAddressList otherRecipients;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpOption<string> body;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<string>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchMessageAfterHtml(IMessageSummary summary, InternetAddressList otherRecipients, FSharpOption<string> body, System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<string>> awt)
            {
                this.summary = summary;
                this.otherRecipients = otherRecipients;
                this.body = body;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class AddressListToString : FSharpFunc<InternetAddressList, string>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AddressListToString()
            {

            }
            internal static readonly AddressListToString Instance = new AddressListToString();
            public override string Invoke(InternetAddressList ilist)
            {
                return ((object)ilist).ToString();
            }
        }
        [Serializable]
        internal sealed class ToLocalDateTime : FSharpFunc<DateTimeOffset, DateTime>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ToLocalDateTime()
            {

            }
            internal static readonly ToLocalDateTime Instance = new ToLocalDateTime();
            public override DateTime Invoke(DateTimeOffset dt)
            {
                return dt.LocalDateTime;
            }
        }
        [Serializable]
        internal sealed class StringToString : FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StringToString()
            {

            }
            internal static readonly StringToString Instance = new StringToString();
            public override string Invoke(string s)
            {
                return ((object)s).ToString();
            }
        }
        [Serializable]
        internal sealed class SizeToDecimal : FSharpFunc<uint, decimal>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SizeToDecimal()
            {

            }
            internal static readonly SizeToDecimal Instance = new SizeToDecimal();
            public override decimal Invoke(uint d)
            {
                return Convert.ToDecimal(d);
            }
        }
        [Serializable]
        internal sealed class FetchIdentitiesAfterSearch : FSharpFunc<Unit, Ply<IMessageSummary[]>>
        {
            public EmailFetcher fetcher;
            public FetchEmailOptions options;
            public CancellationToken token;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<IList<UniqueId>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchIdentitiesAfterSearch(EmailFetcher fetcher, FetchEmailOptions options, CancellationToken token, System.Runtime.CompilerServices.TaskAwaiter<IList<UniqueId>> awt)
            {
                this.fetcher = fetcher;
                this.options = options;
                this.token = token;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchIdentitiesAfterFilter : FSharpFunc<Unit, Ply<IMessageSummary[]>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<IList<UniqueId>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchIdentitiesAfterFilter(EmailFetcher fetcher, CancellationToken token, System.Runtime.CompilerServices.TaskAwaiter<IList<UniqueId>> awt)
            {
                this.fetcher = fetcher;
                this.token = token;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class NoUniqueIds : FSharpFunc<Unit, Ply<IList<UniqueId>>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoUniqueIds()
            {

            }
            internal static readonly NoUniqueIds Instance = new NoUniqueIds();
            public override Ply<IList<UniqueId>> Invoke(Unit _unit)
            {
                return new Ply<IList<UniqueId>>((IList<UniqueId>)new UniqueId[]{ });
            }
        }
        [Serializable]
        internal sealed class ReturnUniqueIds : FSharpFunc<Unit, Ply<IList<UniqueId>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IList<UniqueId> uniqueIds;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ReturnUniqueIds(IList<UniqueId> uniqueIds)
            {
                this.uniqueIds = uniqueIds;
            }
            public override Ply<IList<UniqueId>> Invoke(Unit _unit)
            {
                return new Ply<IList<UniqueId>>(this.uniqueIds);
            }
        }
        [Serializable]
        internal sealed class FetchIdentitiesDone : FSharpFunc<Unit, Ply<IMessageSummary[]>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<IList<IMessageSummary>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchIdentitiesDone(System.Runtime.CompilerServices.TaskAwaiter<IList<IMessageSummary>> awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class IdentitiesByDate
        {
            /// <summary>
            /// Selector for the nullable arrival date. A summary with no InternalDate gives null
            /// rather than throwing.
            /// </summary>
            internal static DateTimeOffset? internalDate(IMessageSummary x)
            {
                return x.InternalDate;
            }
        }
        [Serializable]
        internal sealed class FetchIdentities : FSharpFunc<Unit, Ply<IMessageSummary[]>>
        {
            public EmailFetcher fetcher;
            public FetchEmailOptions options;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchIdentities(EmailFetcher fetcher, FetchEmailOptions options, CancellationToken token)
            {
                this.fetcher = fetcher;
                this.options = options;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class AndIfQuery : FSharpFunc<SearchQuery, SearchQuery>
        {
            public bool condition;
            public FSharpFunc<Unit, SearchQuery> secondQueryFactory;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AndIfQuery(bool condition, FSharpFunc<Unit, SearchQuery> secondQueryFactory)
            {
                this.condition = condition;
                this.secondQueryFactory = secondQueryFactory;
            }
            /// <summary>
            /// The factory is called with null, which is F#'s unit value, and only on the true
            /// branch. Any reads it makes, such as an option's Value, happen only when the
            /// condition holds.
            /// </summary>
            public override SearchQuery Invoke(SearchQuery query)
            {
                if (this.condition)
                {
                    return SearchQuery.And(query, this.secondQueryFactory.Invoke(null));
                }
                else
                {
                    return query;
                }
            }
        }
        [Serializable]
        internal sealed class FetchBodyParts : FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> deduplicate;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchBodyParts(EmailFetcher @this, FSharpFunc<string, string> deduplicate, IMessageSummary summary, CancellationToken token)
            {
                this.@this = @this;
                this.deduplicate = deduplicate;
                this.summary = summary;
                this.token = token;
            }
            public override Ply<FSharpOption<Tuple<MimeEntity, string>[]>> Invoke(Unit _unit)
            {
                // Wraps FetchBodyPartsBody in FetchBodyPartsError. Downloading parts thus follows
                // the same None-on-command-error rule as FetchMessage.
                return TplPrimitives.tryWith<FSharpOption<Tuple<MimeEntity, string>[]>>((FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>)new FetchBodyPartsBody(this.@this, deduplicate, summary, token), (FSharpFunc<Exception, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>)new FetchBodyPartsError(this.@this));
            }
        }
        [Serializable]
        internal sealed class FetchBodyPartsError : FSharpFunc<Exception, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher @this;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchBodyPartsError(EmailFetcher @this)
            {
                this.@this = @this;
            }
            /// <summary>
            /// Same rule as FetchMessageError. An ImapCommandException on a live connection yields
            /// None, so that message's parts are skipped. Anything else, including a lost
            /// connection, is rethrown with its original stack trace.
            /// </summary>
            public override Ply<FSharpOption<Tuple<MimeEntity, string>[]>> Invoke(Exception ex)
            {
                bool match_14;
                if ((ex as ImapCommandException) != null)
                {
                    if (((IMailService)this.@this.client).IsConnected)
                    {
                        match_14 = true;
                    }
                    else
                    {
                        match_14 = false;
                    }
                }
                else
                {
                    match_14 = false;
                }
                if (match_14)
                {
                    return new Ply<FSharpOption<Tuple<MimeEntity, string>[]>>((FSharpOption<Tuple<MimeEntity, string>[]>)null);
                }
                else
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
                    // Not reached after Throw. It is present only because C# requires a return
                    // value on this path.
                    return default(Ply<FSharpOption<Tuple<MimeEntity, string>[]>>);
                }
            }
        }
        [Serializable]
        internal sealed class FetchBodyPartsBody : FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> deduplicate;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchBodyPartsBody(EmailFetcher @this, FSharpFunc<string, string> deduplicate, IMessageSummary summary, CancellationToken token)
            {
                this.@this = @this;
                this.deduplicate = deduplicate;
                this.summary = summary;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class FetchBodyPartsDone : FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<Tuple<MimeEntity, string>[]> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchBodyPartsDone(System.Runtime.CompilerServices.TaskAwaiter<Tuple<MimeEntity, string>[]> awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchAttachmentTask : FSharpFunc<BodyPartBasic, Task<Tuple<MimeEntity, string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> deduplicate;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAttachmentTask(EmailFetcher @this, FSharpFunc<string, string> deduplicate, IMessageSummary summary, CancellationToken token)
            {
                this.@this = @this;
                this.deduplicate = deduplicate;
                this.summary = summary;
                this.token = token;
            }
            public override Task<Tuple<MimeEntity, string>> Invoke(BodyPartBasic attachment)
            {
                return TplPrimitives.runAsTask<Tuple<MimeEntity, string>>(new FetchAttachment(this.@this, deduplicate, summary, token, attachment));
            }
        }
        [Serializable]
        internal sealed class FetchAttachment : FSharpFunc<Unit, Ply<Tuple<MimeEntity, string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> deduplicate;
            public IMessageSummary summary;
            public CancellationToken token;
            public BodyPartBasic attachment;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAttachment(EmailFetcher @this, FSharpFunc<string, string> deduplicate, IMessageSummary summary, CancellationToken token, BodyPartBasic attachment)
            {
                this.@this = @this;
                this.deduplicate = deduplicate;
                this.summary = summary;
                this.token = token;
                this.attachment = attachment;
            }
        }
        [Serializable]
        internal sealed class FetchAttachmentDone : FSharpFunc<Unit, Ply<Tuple<MimeEntity, string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> deduplicate;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<MimeEntity> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAttachmentDone(FSharpFunc<string, string> deduplicate, System.Runtime.CompilerServices.TaskAwaiter<MimeEntity> awt)
            {
                this.deduplicate = deduplicate;
                this.awt = awt;
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class HoursByDate
        {
            /// <summary>
            /// Nullable arrival-date selector for the hour-based steps. It returns null when the
            /// server gave no date.
            /// </summary>
            internal static DateTimeOffset? internalDate(IMessageSummary x)
            {
                return x.InternalDate;
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class NewerThan
        {
            public DateTime minDateTime;
            public NewerThan(DateTime minDateTime)
            {
                this.minDateTime = minDateTime;
            }
            /// <summary>
            /// Compares in local time and strictly. With a cutoff of 08:00, a message at 08:00 is
            /// rejected and one at 08:01 passes. Summaries with no InternalDate return true, so
            /// they are kept rather than dropped.
            /// </summary>
            internal bool isNewer(IMessageSummary x)
            {
                var local = x.InternalDate;
                if (local.HasValue)
                {
                    local = x.InternalDate;
                    DateTimeOffset date = local.Value;
                    return DateTime.Compare(date.LocalDateTime, this.minDateTime) > 0;
                }
                else
                {
                    return true;
                }
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class HoursUniqueId
        {
            /// <summary>
            /// Projects a summary back to its UniqueId, for turning filtered summaries into an id
            /// list.
            /// </summary>
            internal static UniqueId uniqueId(IMessageSummary x)
            {
                return x.UniqueId;
            }
        }
        [Serializable]
        internal sealed class TakeLastHours : FSharpFunc<Unit, Ply<IList<UniqueId>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            public CancellationToken cToken;
            public IList<UniqueId> allMatchingIds;
            public int numberOfHours;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TakeLastHours(EmailFetcher fetcher, CancellationToken cToken, IList<UniqueId> allMatchingIds, int numberOfHours)
            {
                this.fetcher = fetcher;
                this.cToken = cToken;
                this.allMatchingIds = allMatchingIds;
                this.numberOfHours = numberOfHours;
            }
        }
        [Serializable]
        internal sealed class TakeLastHoursDone : FSharpFunc<Unit, Ply<IList<UniqueId>>>
        {
            public int numberOfHours;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<IList<IMessageSummary>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TakeLastHoursDone(int numberOfHours, System.Runtime.CompilerServices.TaskAwaiter<IList<IMessageSummary>> awt)
            {
                this.numberOfHours = numberOfHours;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class TakeLatest : FSharpFunc<Unit, Ply<IList<UniqueId>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            public CancellationToken cToken;
            public IList<UniqueId> allMatchingIds;
            public int numberOfMessages;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TakeLatest(EmailFetcher fetcher, CancellationToken cToken, IList<UniqueId> allMatchingIds, int numberOfMessages)
            {
                this.fetcher = fetcher;
                this.cToken = cToken;
                this.allMatchingIds = allMatchingIds;
                this.numberOfMessages = numberOfMessages;
            }
        }
        [Serializable]
        internal sealed class TakeLatestDone : FSharpFunc<Unit, Ply<IList<UniqueId>>>
        {
            public int numberOfMessages;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<IList<IMessageSummary>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TakeLatestDone(int numberOfMessages, System.Runtime.CompilerServices.TaskAwaiter<IList<IMessageSummary>> awt)
            {
                this.numberOfMessages = numberOfMessages;
                this.awt = awt;
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class LatestByDate
        {
            /// <summary>
            /// Nullable arrival-date selector for the count-based steps.
            /// </summary>
            internal static DateTimeOffset? internalDate(IMessageSummary x)
            {
                return x.InternalDate;
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class LatestUniqueId
        {
            /// <summary>
            /// Projects a summary to its UniqueId for the count-based steps.
            /// </summary>
            internal static UniqueId uniqueId(IMessageSummary x)
            {
                return x.UniqueId;
            }
        }
        [Serializable]
        internal sealed class NoHtmlBody : FSharpFunc<Unit, Ply<FSharpOption<string>>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoHtmlBody()
            {

            }
            internal static readonly NoHtmlBody Instance = new NoHtmlBody();
            public override Ply<FSharpOption<string>> Invoke(Unit _unit)
            {
                return new Ply<FSharpOption<string>>((FSharpOption<string>)null);
            }
        }
        [Serializable]
        internal sealed class FetchHtmlBody : FSharpFunc<Unit, Ply<FSharpOption<string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchHtmlBody(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token)
            {
                this.fetcher = fetcher;
                this.summary = summary;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class FetchHtmlBodyDone : FSharpFunc<Unit, Ply<FSharpOption<string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<MimeEntity> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchHtmlBodyDone(System.Runtime.CompilerServices.TaskAwaiter<MimeEntity> awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class NoTextBody : FSharpFunc<Unit, Ply<FSharpOption<string>>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoTextBody()
            {

            }
            internal static readonly NoTextBody Instance = new NoTextBody();
            public override Ply<FSharpOption<string>> Invoke(Unit _unit)
            {
                return new Ply<FSharpOption<string>>((FSharpOption<string>)null);
            }
        }
        [Serializable]
        internal sealed class FetchTextBody : FSharpFunc<Unit, Ply<FSharpOption<string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher fetcher;
            public IMessageSummary summary;
            public CancellationToken token;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchTextBody(EmailFetcher fetcher, IMessageSummary summary, CancellationToken token)
            {
                this.fetcher = fetcher;
                this.summary = summary;
                this.token = token;
            }
        }
        [Serializable]
        internal sealed class FetchTextBodyDone : FSharpFunc<Unit, Ply<FSharpOption<string>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<MimeEntity> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchTextBodyDone(System.Runtime.CompilerServices.TaskAwaiter<MimeEntity> awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class StoreAttachment : FSharpFunc<Unit, Ply<string>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string destinationFolder;
            public CancellationToken cToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MimeEntity entity;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string fileName;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StoreAttachment(IMessageSummary summary, string destinationFolder, CancellationToken cToken, MimeEntity entity, string fileName)
            {
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.cToken = cToken;
                this.entity = entity;
                this.fileName = fileName;
            }
            public override Ply<string> Invoke(Unit _unit)
            {
                // Cancellation is checked before the guarded block. An already-cancelled token
                // therefore throws OperationCanceledException directly, and StoreAttachmentError
                // never sees it.
                this.cToken.ThrowIfCancellationRequested();
                // Errors inside StoreAttachmentBody go to StoreAttachmentError. The handler gets
                // the summary and file name to describe the failure, while the body step receives
                // only what it needs to write.
                var computedExpr = TplPrimitives.tryWith<string>((FSharpFunc<Unit, Ply<string>>)new StoreAttachmentBody(destinationFolder, cToken, entity, fileName), (FSharpFunc<Exception, Ply<string>>)new StoreAttachmentError(summary, fileName));
                return computedExpr;
            }
        }
        [Serializable]
        internal sealed class StoreAttachmentError : FSharpFunc<Exception, Ply<string>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string fileName;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StoreAttachmentError(IMessageSummary summary, string fileName)
            {
                this.summary = summary;
                this.fileName = fileName;
            }
            /// <summary>
            /// Cancellation, including TaskCanceledException which derives from it, is rethrown
            /// unchanged, so callers can tell a stop request from a failed save. Every other error
            /// becomes a FetchAttachmentException carrying the message subject, the file name and
            /// the original exception as its inner exception.
            /// </summary>
            public override Ply<string> Invoke(Exception e)
            {
                if ((e as OperationCanceledException) != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
                    // Not reached after Throw; it satisfies C#'s need for a return value.
                    return default(Ply<string>);
                }
                else
                {
                    // The subject is passed as it is and can be null when the envelope has none.
                    var e_6 = new FetchAttachmentException(summary.Envelope.Subject, fileName, e);
                    throw e_6;
                }
            }
        }
        [Serializable]
        internal sealed class StoreAttachmentBody : FSharpFunc<Unit, Ply<string>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string destinationFolder;
            public CancellationToken cToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MimeEntity entity;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string fileName;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StoreAttachmentBody(string destinationFolder, CancellationToken cToken, MimeEntity entity, string fileName)
            {
                this.destinationFolder = destinationFolder;
                this.cToken = cToken;
                this.entity = entity;
                this.fileName = fileName;
            }
        }
        [Serializable]
        internal sealed class StoreAttachmentDone : FSharpFunc<Unit, Ply<string>>
        {
            public string filePath;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StoreAttachmentDone(string filePath, System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.filePath = filePath;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class WriteAttachmentFile : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cToken;
            public string filePath;
            public MimeKit.MimePart part;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal WriteAttachmentFile(CancellationToken cToken, string filePath, MimeKit.MimePart part)
            {
                this.cToken = cToken;
                this.filePath = filePath;
                this.part = part;
            }
            public override Ply<Unit> Invoke(Unit _unit)
            {
                // File.Create makes the file or truncates an existing file with the same path. A
                // repeated name therefore overwrites the earlier attachment. The stream is opened
                // before tryFinally, so if creation fails there is nothing to dispose.
                var disposable = File.Create(filePath);
                // tryFinally runs DisposeFileStream after the write finishes or fails, so the file
                // handle is released in both cases.
                return TplPrimitives.tryFinally<Unit>((FSharpFunc<Unit, Ply<Unit>>)new WriteAttachmentContent(cToken, part, disposable), (FSharpFunc<Unit, Unit>)new DisposeFileStream(disposable));
            }
        }
        [Serializable]
        internal sealed class WriteAttachmentContent : FSharpFunc<Unit, Ply<Unit>>
        {
            public CancellationToken cToken;
            public MimeKit.MimePart part;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FileStream disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal WriteAttachmentContent(CancellationToken cToken, MimeKit.MimePart part, FileStream disposable)
            {
                this.cToken = cToken;
                this.part = part;
                this.disposable = disposable;
            }
            public override Ply<Unit> Invoke(Unit _unit)
            {
                // Hands the token, the part and the open stream to writePartContentAsync. The
                // stream stays open until the finally step of WriteAttachmentFile closes it.
                return Fetcher.writePartContentAsync(cToken, part, disposable);
            }
        }
        [Serializable]
        internal sealed class DisposeFileStream : FSharpFunc<Unit, Unit>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FileStream disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DisposeFileStream(FileStream disposable)
            {
                this.disposable = disposable;
            }
        }
        [Serializable]
        internal sealed class WriteAttachmentDone : FSharpFunc<Unit, Ply<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal WriteAttachmentDone(System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class StoreAttachments : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string destinationFolder;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool fetchImages;
            public CancellationToken cToken;
            public FetchedMessage fetchedMessage;
            public Tuple<MimeEntity, string>[] fetchedBodyParts;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StoreAttachments(IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken cToken, FetchedMessage fetchedMessage, Tuple<MimeEntity, string>[] fetchedBodyParts)
            {
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.fetchImages = fetchImages;
                this.cToken = cToken;
                this.fetchedMessage = fetchedMessage;
                this.fetchedBodyParts = fetchedBodyParts;
            }
        }
        [Serializable]
        internal sealed class StoreAttachmentsDone : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            public FetchedMessage fetchedMessage;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<string[]> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StoreAttachmentsDone(FetchedMessage fetchedMessage, System.Runtime.CompilerServices.TaskAwaiter<string[]> awt)
            {
                this.fetchedMessage = fetchedMessage;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class ShouldStorePart : FSharpFunc<Tuple<MimeEntity, string>, bool>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool fetchImages;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ShouldStorePart(bool fetchImages)
            {
                this.fetchImages = fetchImages;
            }
            /// <summary>
            /// With fetchImages set, every part passes. Without it, a part is dropped when isImage
            /// reports it; for example, a part typed image/png is skipped whatever its name. A part
            /// that fails both image tests is kept either way.
            /// </summary>
            public override bool Invoke(Tuple<MimeEntity, string> e)
            {
                MimeEntity entity = e.Item1;
                string fileName = e.Item2;
                if (this.fetchImages)
                {
                    return true;
                }
                else
                {
                    return !Fetcher.isImage(entity, fileName);
                }
            }
        }
        [Serializable]
        internal sealed class StorePart : FSharpFunc<Tuple<MimeEntity, string>, Task<string>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string destinationFolder;
            public CancellationToken cToken;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal StorePart(IMessageSummary summary, string destinationFolder, CancellationToken cToken)
            {
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.cToken = cToken;
            }
            /// <summary>
            /// Each part starts its own task through storeAttachmentAsync. Several attachments of
            /// one message can therefore be in flight at once.
            /// </summary>
            public override Task<string> Invoke(Tuple<MimeEntity, string> part)
            {
                return Fetcher.storeAttachmentAsync(summary, destinationFolder, cToken, part.Item1, part.Item2);
            }
        }
        [Serializable]
        internal sealed class NoStoredMessage : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NoStoredMessage()
            {

            }
            internal static readonly NoStoredMessage Instance = new NoStoredMessage();
            public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit _unit)
            {
                return new Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>((FSharpOption<Tuple<FetchedMessage, string[]>>)null);
            }
        }
        [Serializable]
        internal sealed class FetchAndStoreWithMessage : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public EmailFetcher @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string destinationFolder;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool fetchImages;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> deduplicate;
            public FetchedMessage fetchedMessage;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAndStoreWithMessage(EmailFetcher @this, IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken token, FSharpFunc<string, string> deduplicate, FetchedMessage fetchedMessage)
            {
                this.@this = @this;
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.fetchImages = fetchImages;
                this.token = token;
                this.deduplicate = deduplicate;
                this.fetchedMessage = fetchedMessage;
            }
        }
        [Serializable]
        internal sealed class FetchAndStoreAfterParts : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public IMessageSummary summary;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string destinationFolder;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool fetchImages;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;
            public FetchedMessage fetchedMessage;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<Tuple<MimeEntity, string>[]>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAndStoreAfterParts(IMessageSummary summary, string destinationFolder, bool fetchImages, CancellationToken token, FetchedMessage fetchedMessage, System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<Tuple<MimeEntity, string>[]>> awt)
            {
                this.summary = summary;
                this.destinationFolder = destinationFolder;
                this.fetchImages = fetchImages;
                this.token = token;
                this.fetchedMessage = fetchedMessage;
                this.awt = awt;
            }
        }
        [Serializable]
        internal sealed class FetchAndStoreAttachmentsDone : FSharpFunc<Unit, Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awt;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FetchAndStoreAttachmentsDone(System.Runtime.CompilerServices.TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awt)
            {
                this.awt = awt;
            }
        }
    }
}
