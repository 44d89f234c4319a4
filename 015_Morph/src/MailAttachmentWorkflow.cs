/*
 * Names the MIME parts of IMAP messages, decides which parts count as attachments, and starts the
 * async work that fetches, names, filters and saves them. Each Task-returning method wraps a
 * closure object in TplPrimitives.runAsTask, so the work runs as a Task built on Ply. Each closure
 * keeps its captured arguments as public fields. GetAttachmentFileName gives an entity a name, and
 * ResolvePartName pairs that name with the entity. Errors are handled by tryWith handlers: one
 * turns an IMAP command failure into None, and another wraps failures other than cancellation in
 * QuotedValueException.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using MimeKit;
using Ply;
using Morph.FSContracts;
using System.IO;
using MailKit;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using MailKit.Net.Imap;
using System.Runtime.ExceptionServices;
using Microsoft.FSharp.Collections;
using System.Text.RegularExpressions;

internal static partial class MailAttachmentWorkflow
{
    /// <summary>
    /// Picks a raw name based on the kind of entity, then passes it through nameMapper, so the
    /// mapper sees every name, including generated ones. A MessagePart uses its disposition file
    /// name, or else a new GUID joined to its content-type name by a looked-up separator, or else a
    /// bare GUID. A MimePart uses its FileName, or else a bare GUID. A new GUID is made on each
    /// call, so two calls on the same nameless part return different names; a name stays stable
    /// only if it is resolved once and kept.
    /// </summary>
    internal static string GetAttachmentFileName(MimeEntity entity, FSharpFunc<string, string> nameMapper)
    {
        FSharpFunc<string, string> mapper = nameMapper;
        string id;
        // This is null unless the entity is a MimePart. MessagePart is tested first, and an entity
        // that is neither type goes to the final branch.
        MimePart attMimepart = entity as MimePart;
        if (entity is MessagePart)
        {
            // Null and empty file names are both skipped, so a disposition whose FileName is ""
            // still falls back to the content-type name.
            if (entity.ContentDisposition != null 
                && !(String.IsNullOrEmpty(entity.ContentDisposition.FileName)))
            {
                id = entity.ContentDisposition.FileName;
            }
            else
            {
                if (entity.ContentType != null 
                    && !(String.IsNullOrEmpty(entity.ContentType.Name)))
                {
                    // The GUID prefix keeps names distinct when several embedded messages share
                    // the same content-type name.
                    Guid guid = Guid.NewGuid();
                    id = guid.ToString() 
                        + StringLookup.LookupString(-1667705157) + entity.ContentType.Name;
                }
                else
                {
                    Guid guid = Guid.NewGuid();
                    id = guid.ToString();
                }
            }
        }
        else if (attMimepart != null)
        {
            // MimeKit's FileName looks at the Content-Disposition filename first and then at the
            // Content-Type name, so only a part with neither gets a GUID.
            if (!(string.IsNullOrEmpty(attMimepart.FileName)))
            {
                id = attMimepart.FileName;
            }
            else
            {
                Guid guid = Guid.NewGuid();
                id = guid.ToString();
            }
        }
        else
        {
            // Reached for an entity that is neither a MessagePart nor a MimePart, such as a
            // Multipart. The name comes from Helper.systemfail with a looked-up message.
            id = Morph.FSContracts.Helper.systemfail<string>(StringLookup.LookupString(-1667699696));
        }
        return mapper.Invoke(id);
    }

    /// <summary>
    /// Pairs the entity with its mapped name and returns the pair as an immediate Ply result, so it
    /// can serve as a step inside a larger Ply computation.
    /// </summary>
    internal static Ply<Tuple<MimeEntity, string>> ResolvePartName(FSharpFunc<string, string> nameMapper, MimeEntity entity)
    {
        string text = GetAttachmentFileName(entity, nameMapper);
        return new Ply<Tuple<MimeEntity, string>>(new Tuple<MimeEntity, string>(entity, text));
    }

    /// <summary>
    /// Starts fetching a message's parts as a Task. If the fetch raises ImapCommandException while
    /// the folder is still open, the result is None instead of an exception. Other failures come
    /// out of the task.
    /// </summary>
    internal static Task<FSharpOption<Tuple<MimeEntity, string>[]>> DownloadAttachmentsAsync(CancellationToken cancelToken, FSharpFunc<string, string> nameMapper, ImapFolder folder, IMessageSummary summary)
    {
        Task<FSharpOption<Tuple<MimeEntity, string>[]>> task = TplPrimitives.runAsTask(new FetchPartsComputation(cancelToken, nameMapper, folder, summary));
        return task;
    }

    /// <summary>
    /// Returns true when the entity's media type equals the looked-up type; string.Equals here is
    /// an ordinal, case-sensitive comparison. Otherwise it defers to the extension check on
    /// fileName. A null ContentType skips the first test instead of failing.
    /// </summary>
    internal static bool IsAttachmentPart(MimeEntity entity, string fileName)
    {
        if ((entity.ContentType != null) && string.Equals(entity.ContentType.MediaType, StringLookup.LookupString(-1667699658)))
        {
            return true;
        }
        return MailUtilities.IsAllowedExtension(fileName);
    }

    /// <summary>
    /// Same rule as IsAttachmentPart, applied to a server-side body-part summary. It uses the
    /// summary's own FileName instead of a resolved name, so no content has to be downloaded first.
    /// </summary>
    internal static bool IsAttachmentBodyPart(BodyPartBasic part)
    {
        if ((part.ContentType != null) && string.Equals(part.ContentType.MediaType, StringLookup.LookupString(-1667699658)))
        {
            return true;
        }
        return MailUtilities.IsAllowedExtension(part.FileName);
    }

    /// <summary>
    /// Resolves one part name as a Task. Cancellation is checked before any work starts. Any
    /// failure other than cancellation reaches the caller as a QuotedValueException built from
    /// subject and fallbackName.
    /// </summary>
    internal static Task<string> ResolvePartNameAsync(CancellationToken cancelToken, string nameMapper, string subject, MimeEntity entity, string fallbackName)
    {
        return TplPrimitives.runAsTask(new TryResolvePartName(cancelToken, nameMapper, subject, entity, fallbackName));
    }

    /// <summary>
    /// Runs the save of the given (entity, name) pairs through FetchPartsWithFilter, which carries
    /// includeInline and subject as captured fields.
    /// </summary>
    internal static Task<string[]> SaveAttachmentsAsync(CancellationToken cancelToken, bool includeInline, string subject, IMessageSummary summary, Tuple<MimeEntity, string>[] parts)
    {
        return TplPrimitives.runAsTask(new FetchPartsWithFilter(cancelToken, includeInline, subject, summary, parts));
    }

    /// <summary>
    /// Reads only the message summary, so there is no server round trip. The answer is computed
    /// from Summary.Attachments when the task runs.
    /// </summary>
    internal static Task<bool> HasAttachmentsAsync(CancellationToken cancelToken, bool includeAll, ImapFolder folder, IMessageSummary summary)
    {
        return TplPrimitives.runAsTask(new HasAttachmentComputation(includeAll, summary));
    }

    internal static Task<string[]> GetAttachmentNamesAsync(CancellationToken cancelToken, bool includeInline, string subject, ImapFolder folder, IMessageSummary summary)
    {
        return TplPrimitives.runAsTask(new SummaryFetchComputation(cancelToken, includeInline, subject, folder, summary));
    }

    /// <summary>
    /// Error handler for FetchPartsComputation. An ImapCommandException raised while Folder is
    /// still open becomes None. Any other exception, or a command failure after the folder has
    /// closed, is rethrown with its original stack trace.
    /// </summary>
    [Serializable]
    internal sealed class SuppressClosedFolderError : FSharpFunc<Exception, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
    {
        // free variables
        public ImapFolder Folder;

        [DebuggerNonUserCode]
        internal SuppressClosedFolderError(ImapFolder folder)
        {
            Folder = folder;
        }

        public override Ply<FSharpOption<Tuple<MimeEntity, string>[]>> Invoke(Exception exception)
        {
            var imapCommandException = exception as ImapCommandException;
            if ((imapCommandException != null) && Folder.IsOpen)
            {
                // F# represents None as a null FSharpOption, so this is the None result and not a
                // missing value.
                var nullStuff = (FSharpOption<Tuple<MimeEntity, string>[]>)null;
                return new Ply<FSharpOption<Tuple<MimeEntity, string>[]>>(nullStuff);
            }
            // Throw always throws here. The default value below exists only so the method compiles
            // and is never returned.
            ExceptionDispatchInfo.Capture(exception).Throw();
            Ply<FSharpOption<Tuple<MimeEntity, string>[]>> result = default(Ply<FSharpOption<Tuple<MimeEntity, string>[]>>);
            return result;
        }
    }

    /// <summary>
    /// Deferred body of the try block in SavePartToFile. It writes Part to OutputStream through
    /// WritePartToStream when the Ply computation invokes it, not when it is constructed.
    /// </summary>
    [Serializable]
    internal sealed class WritePartContentAsync : FSharpFunc<Unit, Ply<Unit>>
    {
        // free variables
        public CancellationToken CancelToken;
        public MimePart Part;
        /// <summary>
        /// SavePartToFile opens this stream and closes it in its finally step; this closure only
        /// writes to it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FileStream OutputStream;

        [DebuggerNonUserCode]
        internal WritePartContentAsync(CancellationToken cancelToken, MimePart part, FileStream outputStream)
        {
            CancelToken = cancelToken;
            Part = part;
            OutputStream = outputStream;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            return MailAttachmentWorkflow.WritePartToStream(CancelToken, Part, OutputStream);
        }
    }

    /// <summary>
    /// Predicate for HasAttachmentComputation. With IncludeAll set it matches every part; otherwise
    /// it matches parts that are not attachment-type.
    /// </summary>
    [Serializable]
    internal sealed class AttachmentFilter : FSharpFunc<BodyPartBasic, bool>
    {
        // free variables
        public bool IncludeAll;

        [DebuggerNonUserCode]
        internal AttachmentFilter(bool includeAll)
        {
            IncludeAll = includeAll;
        }

        public override bool Invoke(BodyPartBasic part)
        {
            // Because of this, with IncludeAll set, any message that has at least one summary
            // attachment reports true.
            return ((IncludeAll) ? true : !(MailAttachmentWorkflow.IsAttachmentBodyPart(part)));
        }
    }

    [Serializable]
    internal sealed partial class FetchResultContinuation : FSharpFunc<Unit, Ply<string[]>>
    {
        // free variables
        public CancellationToken CancelToken;
        public bool IncludeInline;
        public string Subject;
        public IMessageSummary Summary;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Tuple<MimeEntity, string>[]>> Awaiter;

        [DebuggerNonUserCode]
        internal FetchResultContinuation(CancellationToken cancelToken, bool includeInline, string subject, IMessageSummary summary, TaskAwaiter<FSharpOption<Tuple<MimeEntity, string>[]>> awaiter)
        {
            CancelToken = cancelToken;
            IncludeInline = includeInline;
            Subject = subject;
            Summary = summary;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Filter over resolved (entity, name) pairs. With IncludeAll set it keeps every pair.
    /// Otherwise it drops the pairs that IsAttachmentPart accepts, judging by both the media type
    /// and the extension of the resolved name.
    /// </summary>
    [Serializable]
    internal sealed class EntityNotBinaryFilter : FSharpFunc<Tuple<MimeEntity, string>, bool>
    {
        // free variables
        public bool IncludeAll;

        [DebuggerNonUserCode]
        internal EntityNotBinaryFilter(bool includeAll)
        {
            IncludeAll = includeAll;
        }

        public override bool Invoke(Tuple<MimeEntity, string> entry)
        {
            MimeEntity item = entry.Item1;
            string item2 = entry.Item2;
            return ((IncludeAll) ? true : !(MailAttachmentWorkflow.IsAttachmentPart(item, item2)));
        }
    }

    /// <summary>
    /// tryWith handler that lets cancellation through unchanged, so a canceled run can still be
    /// told apart from a failed one. Every other exception is wrapped in QuotedValueException
    /// together with the two captured strings and the original exception.
    /// </summary>
    [Serializable]
    internal sealed class WrapNonCancellationError : FSharpFunc<Exception, Ply<string>>
    {
        // free variables
        public string OperationName;
        public string SourceName;

        [DebuggerNonUserCode]
        internal WrapNonCancellationError(string operationName, string sourceName)
        {
            OperationName = operationName;
            SourceName = sourceName;
        }

        public override Ply<string> Invoke(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
                Ply<string> result = default(Ply<string>);
                return result;
            }
            else
            {
                throw new QuotedValueException(OperationName, SourceName, exception);
            }
        }
    }

    [Serializable]
    internal sealed partial class PartNameResolver : FSharpFunc<Unit, Ply<Tuple<MimeEntity, string>>>
    {
        // free variables
        public CancellationToken CancelToken;
        public FSharpFunc<string, string> NameMapper;
        public ImapFolder Folder;
        public IMessageSummary Summary;
        /// <summary>
        /// The body-part summary this resolver names. The other fields are the same shared context
        /// that PartTaskSelector holds.
        /// </summary>
        public BodyPartBasic Part;

        [DebuggerNonUserCode]
        internal PartNameResolver(CancellationToken cancelToken, FSharpFunc<string, string> nameMapper, ImapFolder folder, IMessageSummary summary, BodyPartBasic part)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Folder = folder;
            Summary = summary;
            Part = part;
        }
    }

    [Serializable]
    internal sealed partial class SummaryFetchComputation : FSharpFunc<Unit, Ply<string[]>>
    {
        // free variables
        public CancellationToken CancelToken;
        public bool IncludeInline;
        public string Subject;
        public ImapFolder Folder;
        /// <summary>
        /// Summary and Folder identify the message whose attachment names GetAttachmentNamesAsync
        /// returns.
        /// </summary>
        public IMessageSummary Summary;

        [DebuggerNonUserCode]
        internal SummaryFetchComputation(CancellationToken cancelToken, bool includeInline, string subject, ImapFolder folder, IMessageSummary summary)
        {
            CancelToken = cancelToken;
            IncludeInline = includeInline;
            Subject = subject;
            Folder = folder;
            Summary = summary;
        }
    }

    [Serializable]
    internal sealed partial class AwaitStringArray : FSharpFunc<Unit, Ply<string[]>>
    {
        /// <summary>
        /// Awaiter for a string-array task that this continuation resumes on.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<string[]> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitStringArray(TaskAwaiter<string[]> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Task body behind ResolvePartNameAsync.
    /// </summary>
    [Serializable]
    internal sealed class TryResolvePartName : FSharpFunc<Unit, Ply<string>>
    {
        // free variables
        public CancellationToken CancelToken;
        public string NameMapper;
        public string Subject;
        public MimeEntity Entity;
        public string FallbackName;

        [DebuggerNonUserCode]
        internal TryResolvePartName(CancellationToken cancelToken, string nameMapper, string subject, MimeEntity entity, string fallbackName)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Subject = subject;
            Entity = entity;
            FallbackName = fallbackName;
        }

        public override Ply<string> Invoke(Unit unit)
        {
            // Checked before the try block is built, so a token that is already canceled throws
            // OperationCanceledException directly and never reaches the wrapping handler.
            CancelToken.ThrowIfCancellationRequested();
            // Subject becomes the handler's OperationName and FallbackName becomes its SourceName,
            // so a wrapped error carries both the message subject and the part's name.
            return TplPrimitives.tryWith(new PartNameComputation(CancelToken, NameMapper, Entity, FallbackName), new WrapNonCancellationError(Subject, FallbackName));
        }
    }

    /// <summary>
    /// Maps one body-part summary to its own Task running PartNameResolver. This lets the parts of
    /// a message be resolved as separate tasks that share the same token, mapper, folder and
    /// summary.
    /// </summary>
    [Serializable]
    internal sealed class PartTaskSelector : FSharpFunc<BodyPartBasic, Task<Tuple<MimeEntity, string>>>
    {
        // free variables
        public CancellationToken CancelToken;
        public FSharpFunc<string, string> NameMapper;
        public ImapFolder Folder;
        public IMessageSummary Summary;

        [DebuggerNonUserCode]
        internal PartTaskSelector(CancellationToken cancelToken, FSharpFunc<string, string> nameMapper, ImapFolder folder, IMessageSummary summary)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Folder = folder;
            Summary = summary;
        }

        public override Task<Tuple<MimeEntity, string>> Invoke(BodyPartBasic part)
        {
            Task<Tuple<MimeEntity, string>> task = TplPrimitives.runAsTask(new PartNameResolver(CancelToken, NameMapper, Folder, Summary, part));
            return task;
        }
    }

    [Serializable]
    internal sealed partial class AwaitStringArrayResult : FSharpFunc<Unit, Ply<string[]>>
    {
        /// <summary>
        /// Awaiter for a string-array task that this continuation resumes on.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<string[]> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitStringArrayResult(TaskAwaiter<string[]> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Per-entry mapper to ResolvePartNameAsync. The entry's resolved name is passed as
    /// fallbackName, and the message subject is read when the mapper is called.
    /// </summary>
    [Serializable]
    internal sealed class ResolvePartNameFromSummary : FSharpFunc<Tuple<MimeEntity, string>, Task<string>>
    {
        // free variables
        public CancellationToken CancelToken;
        public string NameMapper;
        public IMessageSummary Summary;

        [DebuggerNonUserCode]
        internal ResolvePartNameFromSummary(CancellationToken cancelToken, string nameMapper, IMessageSummary summary)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Summary = summary;
        }

        public override Task<string> Invoke(Tuple<MimeEntity, string> entry)
        {
            // Summary.Envelope is read at this point, so the summary must have been fetched with
            // envelope data.
            return MailAttachmentWorkflow.ResolvePartNameAsync(CancelToken, NameMapper, Summary.Envelope.Subject, entry.Item1, entry.Item2);
        }
    }

    [Serializable]
    internal sealed partial class PartNameComputation : FSharpFunc<Unit, Ply<string>>
    {
        // free variables
        public CancellationToken CancelToken;
        public string NameMapper;
        public MimeEntity Entity;
        public string FallbackName;

        [DebuggerNonUserCode]
        internal PartNameComputation(CancellationToken cancelToken, string nameMapper, MimeEntity entity, string fallbackName)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Entity = entity;
            FallbackName = fallbackName;
        }
    }

    [Serializable]
    internal sealed partial class ResolvePartNameAwaiter : FSharpFunc<Unit, Ply<Tuple<MimeEntity, string>>>
    {
        // free variables
        public FSharpFunc<string, string> NameMapper;
        /// <summary>
        /// Awaiter for a task that yields a MimeEntity. NameMapper is captured with it for the step
        /// that runs after that task completes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<MimeEntity> Awaiter;

        [DebuggerNonUserCode]
        internal ResolvePartNameAwaiter(FSharpFunc<string, string> nameMapper, TaskAwaiter<MimeEntity> awaiter)
        {
            NameMapper = nameMapper;
            Awaiter = awaiter;
        }
    }

    /// <summary>
    /// Outer fetch step. It runs FetchPartsInnerComputation under SuppressClosedFolderError, so
    /// only the inner work is guarded, and the handler checks the same Folder.
    /// </summary>
    [Serializable]
    internal sealed class FetchPartsComputation : FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
    {
        // free variables
        public CancellationToken CancelToken;
        public FSharpFunc<string, string> NameMapper;
        public ImapFolder Folder;
        public IMessageSummary Summary;

        [DebuggerNonUserCode]
        internal FetchPartsComputation(CancellationToken cancelToken, FSharpFunc<string, string> nameMapper, ImapFolder folder, IMessageSummary summary)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Folder = folder;
            Summary = summary;
        }

        public override Ply<FSharpOption<Tuple<MimeEntity, string>[]>> Invoke(Unit unit)
        {
            return TplPrimitives.tryWith(new FetchPartsInnerComputation(CancelToken, NameMapper, Folder, Summary), new SuppressClosedFolderError(Folder));
        }
    }

    /// <summary>
    /// Writes one MIME part to the file at FilePath.
    /// </summary>
    [Serializable]
    internal sealed class SavePartToFile : FSharpFunc<Unit, Ply<Unit>>
    {
        // free variables
        public CancellationToken CancelToken;
        public string FilePath;
        public MimePart Part;

        [DebuggerNonUserCode]
        internal SavePartToFile(CancellationToken cancelToken, string filePath, MimePart part)
        {
            CancelToken = cancelToken;
            FilePath = filePath;
            Part = part;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            // File.Create creates the file or truncates an existing one. It runs before the try
            // block, so if it throws there is no stream to close and the write never starts.
            FileStream fileStream = File.Create(FilePath);
            // tryFinally runs CloseFileStream after the write, whether the write completes, fails
            // or is canceled.
            return TplPrimitives.tryFinally(new WritePartContentAsync(CancelToken, Part, fileStream), new CloseFileStream(fileStream));
        }
    }

    /// <summary>
    /// Synchronous check over the summary's attachment list, returned as an immediate Ply result.
    /// </summary>
    [Serializable]
    internal sealed class HasAttachmentComputation : FSharpFunc<Unit, Ply<bool>>
    {
        // free variables
        public bool IncludeAll;
        public IMessageSummary Summary;

        [DebuggerNonUserCode]
        internal HasAttachmentComputation(bool includeAll, IMessageSummary summary)
        {
            IncludeAll = includeAll;
            Summary = summary;
        }

        public override Ply<bool> Invoke(Unit unit)
        {
            // Exists stops at the first match and returns false for an empty list. Example: with
            // IncludeAll false and two summary parts where IsAttachmentBodyPart accepts only the
            // first, the second part matches and the result is true. If IsAttachmentBodyPart
            // accepts both parts, the result is false.
            return new Ply<bool>(SeqModule.Exists(new AttachmentFilter(IncludeAll), Summary.Attachments));
        }
    }

    [Serializable]
    internal sealed partial class FetchPartsInnerComputation : FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
    {
        // free variables
        public CancellationToken CancelToken;
        public FSharpFunc<string, string> NameMapper;
        /// <summary>
        /// This is the same folder instance that SuppressClosedFolderError checks, because
        /// FetchPartsComputation passes one Folder to both.
        /// </summary>
        public ImapFolder Folder;
        public IMessageSummary Summary;

        [DebuggerNonUserCode]
        internal FetchPartsInnerComputation(CancellationToken cancelToken, FSharpFunc<string, string> nameMapper, ImapFolder folder, IMessageSummary summary)
        {
            CancelToken = cancelToken;
            NameMapper = nameMapper;
            Folder = folder;
            Summary = summary;
        }
    }

    [Serializable]
    internal sealed partial class CloseFileStream : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// The stream that SavePartToFile created. This closure is the finally step of that write.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FileStream Stream;

        [DebuggerNonUserCode]
        internal CloseFileStream(FileStream stream)
        {
            Stream = stream;
        }
    }

    [Serializable]
    internal sealed partial class AwaitVoidResult : FSharpFunc<Unit, Ply<Unit>>
    {
        /// <summary>
        /// Awaiter for a task with no result. The continuation resumes once that task finishes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal AwaitVoidResult(TaskAwaiter awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class AwaitPartArray : FSharpFunc<Unit, Ply<FSharpOption<Tuple<MimeEntity, string>[]>>>
    {
        /// <summary>
        /// Awaits a plain (entity, name) array, while this continuation yields the optional form of
        /// that array.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Tuple<MimeEntity, string>[]> Awaiter;

        [DebuggerNonUserCode]
        internal AwaitPartArray(TaskAwaiter<Tuple<MimeEntity, string>[]> awaiter)
        {
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class FetchPartsWithFilter : FSharpFunc<Unit, Ply<string[]>>
    {
        // free variables
        public CancellationToken CancelToken;
        public bool IncludeInline;
        public string Subject;
        public IMessageSummary Summary;
        /// <summary>
        /// (entity, name) pairs of the kind ResolvePartName produces, supplied by
        /// SaveAttachmentsAsync.
        /// </summary>
        public Tuple<MimeEntity, string>[] Parts;

        [DebuggerNonUserCode]
        internal FetchPartsWithFilter(CancellationToken cancelToken, bool includeInline, string subject, IMessageSummary summary, Tuple<MimeEntity, string>[] parts)
        {
            CancelToken = cancelToken;
            IncludeInline = includeInline;
            Subject = subject;
            Summary = summary;
            Parts = parts;
        }
    }

    [Serializable]
    internal sealed partial class AwaitStringResult : FSharpFunc<Unit, Ply<string>>
    {
        // free variables
        public string Value;
        /// <summary>
        /// Awaiter for a task with no result. Value is captured with it for the string that this
        /// continuation yields.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal AwaitStringResult(string value, TaskAwaiter awaiter)
        {
            Value = value;
            Awaiter = awaiter;
        }
    }
}
