/*
 * Fetches email messages through a connector, optionally copies their attachments into a
 * destination folder, and turns the outcome into fields for an action result. Each stage is a Ply
 * step object (an FSharpFunc subclass) whose public fields hold its inputs. TplPrimitives runs
 * these steps: runAsTask starts a chain, combine sequences steps, tryWith runs a handler on
 * failure, and tryFinally always runs a cleanup. UnzipFetchedAttachments takes per-message entries
 * shaped like those from BuildAttachmentEntry and BuildEntryFromKey, drops the empty ones, and
 * splits the rest into the two arrays that FetchFieldsWithCleanup passes on to SaveAllAttachments.
 * Every stage that writes to disk has a paired step that deletes what it wrote when a later step
 * throws, and a temporary folder is removed on success or failure.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.Identity.Client;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using Ply;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static Morph.FSContracts.Helper;
using Morph.Engine.Email;

internal static partial class AttachmentFetchFlows
{
    /// <summary>
    /// Turns the outcome of fetching one message into a per-message entry. A missing message stays
    /// None, a message with no downloaded files gets no AttachmentSource, and otherwise it gets an
    /// AttachmentSource listing the files. The source's name is the last segment of folderPath, so
    /// folderPath "tmp\x1\msg7" holding two files gives a source named "msg7" with those two paths.
    /// The result is wrapped in an already-completed Ply, so no awaiting happens here.
    /// </summary>
    internal static Ply<FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> BuildAttachmentEntry<MessageIdentity>(MessageIdentity messageId, string folderPath, FSharpOption<Tuple<FetchedMessage, string[]>> fetched)
    {
        FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>> entry;
        // An F# option None is represented as null, so this null test is the None case.
        if (fetched == null)
        {
            entry = null;
        }
        else
        {
            FetchedMessage message = fetched.Value.Item1;
            string[] files = fetched.Value.Item2;
            Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>> pair;
            // With zero files there is nothing to copy, so SaveAllAttachments will later pair this
            // message with AttachmentResult.Empty.
            if (files.Length == 0)
            {
                pair = new Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>(messageId, new Tuple<FetchedMessage, FSharpOption<AttachmentSource>>(message, null));
            }
            else
            {
                // The source's Name later becomes the subfolder name in CopyAttachmentsToFolder,
                // so it is taken from the folder the files were downloaded into.
                AttachmentSource source = new AttachmentSource(Path.GetFileName(folderPath), folderPath, files);
                pair = new Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>(messageId, new Tuple<FetchedMessage, FSharpOption<AttachmentSource>>(message, FSharpOption<AttachmentSource>.Some(source)));
            }
            entry = FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>.Some(pair);
        }
        return new Ply<FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>(entry);
    }

    /// <summary>
    /// Builds the same entry shape as BuildAttachmentEntry for a fetch that yields only an optional
    /// message. The AttachmentSource is always None, so any message that gets through is never
    /// copied to disk.
    /// </summary>
    internal static Ply<FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> BuildEntryFromKey<MessageIdentity>(MessageIdentity messageId, FSharpOption<FetchedMessage> fetched)
    {
        FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>> entry;
        if (fetched == null)
        {
            entry = null;
        }
        else
        {
            // Some(message) becomes Some((messageId, (message, None))), which keeps the id paired
            // with its message.
            entry = FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>.Some(new Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>(messageId, new Tuple<FetchedMessage, FSharpOption<AttachmentSource>>(fetched.Value, null)));
        }
        return new Ply<FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>(entry);
    }

    /// <summary>
    /// Starts the fetch for one message id as a Task. When useFolder is true, the folder-based
    /// SingleMessageStep runs with folderPath and skipFolderCheck. Otherwise SingleAttachmentStep
    /// runs with only the fetcher and the id.
    /// </summary>
    internal static Task<FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> RunFetchAttachmentsAsync<MessageIdentity>(CancellationToken cancellationToken, IMessageFetcher<MessageIdentity> messageSource, FSharpOption<string> folderPath, bool useFolder, bool skipFolderCheck, MessageIdentity messageId)
    {
        // Because this check runs before any task exists, a token that is already cancelled makes
        // the call itself throw instead of returning a faulted task.
        cancellationToken.ThrowIfCancellationRequested();
        if (useFolder)
        {
            return TplPrimitives.runAsTask(new SingleMessageStep<MessageIdentity>(cancellationToken, messageSource, folderPath, skipFolderCheck, messageId));
        }
        return TplPrimitives.runAsTask(new SingleAttachmentStep<MessageIdentity>(cancellationToken, messageSource, messageId));
    }

    /// <summary>
    /// Drops the None entries and splits the rest into two index-aligned arrays. ArrayModule.Choose
    /// with the identity chooser keeps each Some value in order, and ArrayModule.Unzip separates
    /// ids from fetched data. For example, [Some(a,x); None; Some(b,y)] gives fetched [x; y] and
    /// ids [a; b]. The returned tuple puts fetched data first and ids second, the reverse of the
    /// order Unzip produces.
    /// </summary>
    internal static Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], MessageIdentity[]>> UnzipFetchedAttachments<MessageIdentity>(FSharpOption<Tuple<MessageIdentity, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[] results)
    {
        Tuple<MessageIdentity[], Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[]> unzipped = ArrayModule.Unzip(ArrayModule.Choose(IdentityOptionMapper<MessageIdentity>.Instance, results));
        MessageIdentity[] messageIds = unzipped.Item1;
        Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[] fetched = unzipped.Item2;
        return new Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], MessageIdentity[]>>(new Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], MessageIdentity[]>(fetched, messageIds));
    }

    /// <summary>
    /// Wraps the batch fetch in an AttachmentFetchStep and runs it as a Task. That step checks the
    /// attachment options and the target folder, then runs the guarded fetch that removes the
    /// folder on failure.
    /// </summary>
    internal static Task<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], MessageIdentity[]>> FetchAttachmentsAsync<FolderIdentity, MessageIdentity>(CancellationToken cancellationToken, IMessageFetcher<MessageIdentity> messageSource, FSharpOption<string> targetFolder, AfterFetchContext fetchContext, MessageIdentity[] messageIds)
    {
        return TplPrimitives.runAsTask(new AttachmentFetchStep<MessageIdentity>(cancellationToken, messageSource, targetFolder, fetchContext, messageIds));
    }

    /// <summary>
    /// Copies one message's attachments straight into folder, passing each file name through
    /// nameMapper, and returns a file-list result. If any copy or the cancellation check throws,
    /// the files this call already placed are deleted and the exception is rethrown. Rolling back
    /// earlier messages is left to SaveAllAttachments.
    /// </summary>
    internal static AttachmentResult CopyAttachmentsWithRename(string folder, AttachmentSource source, FSharpFunc<string, string> nameMapper, CancellationToken cancellationToken)
    {
        // Holds the final paths of copies that completed, for rollback. A copy that threw is not
        // in this list, so rollback does not touch its path.
        FSharpList<string> copiedFiles = FSharpList<string>.Empty;
        AttachmentResult result;
        try
        {
            string[] sourceFiles = source.Files;
            if (sourceFiles == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            // targetFiles stays index-aligned with sourceFiles: entry i is where source file i
            // ended up.
            string[] targetFiles = new string[sourceFiles.Length];
            for (int i = 0; i < targetFiles.Length; i++)
            {
                string sourceFile = sourceFiles[i];
                // Only the file name of the source is kept; its directory is dropped and the name
                // goes through nameMapper. In SaveIntoOneFolder mode the mapper is the shared
                // deduplicator; in other modes it is the identity.
                string targetFile = Path.Combine(folder, nameMapper.Invoke(Path.GetFileName(sourceFile)));
                // Rename mode means an existing file at the target is kept and this copy gets
                // another name, so the path the copy returns is the one recorded.
                targetFile = FileSystemUtil.ReplaceTargetFileWithTempFile(targetFile, sourceFile, FileExistsOptionWithRename.Rename, cancellationToken);
                // The path is recorded for rollback right after the copy returns, before anything
                // else can throw for this file.
                copiedFiles = FSharpList<string>.Cons(targetFile, copiedFiles);
                targetFiles[i] = targetFile;
            }
            result = AttachmentResult.Create(targetFiles);
        }
        catch (Exception)
        {
            // Deletes only files written by this call, newest first because Cons prepends.
            foreach (string copiedFile in copiedFiles)
            {
                File.Delete(copiedFile);
            }
            // The bare throw keeps the original exception and stack trace for the caller's own
            // rollback handler.
            throw;
        }
        return result;
    }

    /// <summary>
    /// Copies one message's attachments into a new subfolder named source.Name under folder,
    /// keeping the original file names. It returns a DirectoryResult that holds the subfolder path
    /// and the file paths. The call fails if the subfolder already exists. Any failure after the
    /// subfolder is created deletes the whole subfolder.
    /// </summary>
    internal static AttachmentResult CopyAttachmentsToFolder(string folder, AttachmentSource source, CancellationToken cancellationToken)
    {
        string targetFolder = Path.Combine(folder, source.Name);
        // The existence check comes before creation. That means the catch below only removes a
        // subfolder this call made, and never a folder that was already there.
        if (Directory.Exists(targetFolder))
        {
            throw new Exception(string.Concat(StringLookup.LookupString(-1667698455), source.Name, StringLookup.LookupString(-1667698624)));
        }
        // Cancellation is checked before CreateDirectory, so a cancelled run leaves no empty
        // subfolder behind.
        cancellationToken.ThrowIfCancellationRequested();
        Directory.CreateDirectory(targetFolder);
        AttachmentResult result;
        try
        {
            string[] sourceFiles = source.Files;
            if (sourceFiles == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            string[] targetFiles = new string[sourceFiles.Length];
            for (int i = 0; i < targetFiles.Length; i++)
            {
                string sourceFile = sourceFiles[i];
                string targetFile = Path.Combine(targetFolder, Path.GetFileName(sourceFile));
                FileSystemUtil.ReplaceTargetFileWithTempFile(targetFile, sourceFile, FileExistsOptionWithRename.Rename, cancellationToken);
                targetFiles[i] = targetFile;
            }
            // DeleteSavedResults reads the folder back from this tuple's first item, so the
            // tuple's shape matters for rollback.
            result = AttachmentResult.Create(new Tuple<string, string[]>(targetFolder, targetFiles));
        }
        catch (Exception)
        {
            // The recursive delete removes every partial copy at once, so no per-file list is
            // needed here.
            Directory.Delete(targetFolder, true);
            throw;
        }
        return result;
    }

    /// <summary>
    /// Best-effort rollback of saved attachments. A DirectoryResult's folder is deleted
    /// recursively, EmptyResult is skipped, and any other result is treated as a file list whose
    /// files are deleted one by one. Errors are caught per result so that one failure does not stop
    /// the cleanup of later results. Only a null array throws.
    /// </summary>
    internal static void DeleteSavedResults(AttachmentResult[] results)
    {
        if (results == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        for (int i = 0; i < results.Length; i++)
        {
            AttachmentResult result = results[i];
            try
            {
                // A result that is neither a DirectoryResult nor an EmptyResult is cast to
                // FileListResult. A failed cast is caught like any other error, and that result is
                // skipped.
                if (result is AttachmentResult.DirectoryResult directoryResult)
                {
                    Directory.Delete(directoryResult.Folder.Item1, true);
                }
                else if (!(result is AttachmentResult.EmptyResult))
                {
                    string[] files = ((AttachmentResult.FileListResult)result).Files;
                    if (files == null)
                    {
                        throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                    }
                    // The catch sits outside this loop, so if one File.Delete throws, the
                    // remaining files of the same result are left in place, but later results are
                    // still processed.
                    for (int j = 0; j < files.Length; j++)
                    {
                        File.Delete(files[j]);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Copies attachments for every fetched message and returns (message, result) pairs aligned
    /// with fetched. With no options nothing is written and every message gets Empty. Otherwise
    /// each message that has an AttachmentSource is copied according to FetchOptions.Mode. If any
    /// message fails, everything saved for earlier messages in this call is deleted before the
    /// exception propagates.
    /// </summary>
    internal static Tuple<FetchedMessage, AttachmentResult>[] SaveAllAttachments(Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[] fetched, FSharpOption<FetchOptions> options, CancellationToken cancellationToken)
    {
        // No options means attachments are not wanted at all, so the messages pass through with
        // AttachmentResult.Empty and no folder is touched.
        if (options == null)
        {
            if (fetched == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            Tuple<FetchedMessage, AttachmentResult>[] unsaved = new Tuple<FetchedMessage, AttachmentResult>[fetched.Length];
            for (int i = 0; i < unsaved.Length; i++)
            {
                unsaved[i] = new Tuple<FetchedMessage, AttachmentResult>(fetched[i].Item1, AttachmentResult.Empty);
            }
            return unsaved;
        }
        FetchOptions fetchOptions = options.Value;
        // FetchOptions.Filter is used as the destination folder for every copy below, and as the
        // parent folder in CreateSubfolder mode.
        string folder = fetchOptions.Filter;
        FSharpFunc<string, string> nameMapper;
        // In SaveIntoOneFolder mode, one deduplicating mapper is built here and shared by all
        // messages in this call. It is seeded with the names already in the folder.
        if (fetchOptions.Mode == FetchEmailAttachmentsMode.SaveIntoOneFolder)
        {
            // Directory.GetFiles lists only files directly in the folder, so names of subfolders
            // or of files nested deeper are not part of the seed.
            string[] existingFiles = Directory.GetFiles(folder);
            string[] existingNames = new string[existingFiles.Length];
            for (int i = 0; i < existingNames.Length; i++)
            {
                existingNames[i] = Path.GetFileName(existingFiles[i]);
            }
            nameMapper = new DeduplicatedNameMapper(Morph.DataServices.Sanitizer.createFilenameDeduplicator(existingNames));
        }
        else
        {
            // CreateSubfolder mode never calls the mapper, so the identity instance only fills the
            // variable.
            nameMapper = IdentityNameMapper.Instance;
        }
        // Collects every non-empty result written so far in this call. A failure on the third
        // message therefore rolls back the first two, while the failing copy cleans up its own
        // partial files.
        FSharpList<AttachmentResult> savedResults = FSharpList<AttachmentResult>.Empty;
        Tuple<FetchedMessage, AttachmentResult>[] results;
        try
        {
            if (fetched == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            results = new Tuple<FetchedMessage, AttachmentResult>[fetched.Length];
            for (int i = 0; i < results.Length; i++)
            {
                FetchedMessage message = fetched[i].Item1;
                FSharpOption<AttachmentSource> source = fetched[i].Item2;
                // Cancellation is checked once per message, before its copy. The resulting
                // exception lands in the catch below and triggers rollback like any other failure.
                cancellationToken.ThrowIfCancellationRequested();
                if (source == null)
                {
                    results[i] = new Tuple<FetchedMessage, AttachmentResult>(message, AttachmentResult.Empty);
                }
                else
                {
                    AttachmentResult saved;
                    switch (fetchOptions.Mode)
                    {
                        case FetchEmailAttachmentsMode.DoNotFetch:
                            // Reaching this is an error: with DoNotFetch a message should not carry
                            // an AttachmentSource, and if it does, the run fails and earlier saves
                            // are rolled back.
                            throw new Exception(StringLookup.LookupString(-1667698573));
                        case FetchEmailAttachmentsMode.CreateSubfolder:
                            saved = CopyAttachmentsToFolder(folder, source.Value, cancellationToken);
                            break;
                        case FetchEmailAttachmentsMode.SaveIntoOneFolder:
                            saved = CopyAttachmentsWithRename(folder, source.Value, nameMapper, cancellationToken);
                            break;
                        default:
                            // An unlisted mode is reported through systemfail, with the mode's
                            // text appended to the message.
                            saved = systemfail<AttachmentResult>(string.Concat(StringLookup.LookupString(-1667698578), fetchOptions.Mode.ToString()));
                            break;
                    }
                    // Only messages that actually had files copied join the rollback list; Empty
                    // results have nothing to delete.
                    savedResults = FSharpList<AttachmentResult>.Cons(saved, savedResults);
                    results[i] = new Tuple<FetchedMessage, AttachmentResult>(message, saved);
                }
            }
        }
        catch (Exception)
        {
            // The list is newest first. Order does not matter here, because each result is deleted
            // on its own and errors are swallowed per result.
            DeleteSavedResults(ListModule.ToArray(savedResults));
            throw;
        }
        return results;
    }

    /// <summary>
    /// Copies the attachments first, then builds fields from them inside tryWith. If the field step
    /// fails, RethrowWithCleanup deletes every saved file or subfolder and rethrows. If
    /// SaveAllAttachments itself throws, it has already rolled back, and the tryWith is never set
    /// up.
    /// </summary>
    internal static Ply<Field[]> FetchFieldsWithCleanup<TMessageId>(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessageFetcher<TMessageId> messageSource, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[] fetched, TMessageId[] messageIds)
    {
        Tuple<FetchedMessage, AttachmentResult>[] savedFiles = SaveAllAttachments(fetched, fetchContext.AttachmentOptions, cancellationToken);
        return TplPrimitives.tryWith<Field[]>(new SavedAttachmentsStep<TMessageId>(fetchContext, cancellationToken, messageSource, messageIds, savedFiles), new RethrowWithCleanup(savedFiles));
    }

    /// <summary>
    /// Creates a random folder under the system temp path only when attachment options are present.
    /// It runs TempFolderFetchStep under tryFinally, so TempFolderCleanup removes that folder
    /// whether the step succeeds or fails. Without options the folder stays None, and the cleanup
    /// does nothing.
    /// </summary>
    internal static Ply<Field[]> FetchFieldsInTempFolder<TMessageId>(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessageFetcher<TMessageId> messageSource, TMessageId[] messageIds)
    {
        FSharpOption<string> tempFolder;
        if (fetchContext.AttachmentOptions == null)
        {
            tempFolder = null;
        }
        else
        {
            tempFolder = FSharpOption<string>.Some(FileSystemUtil.CreateRandomFolder(Path.GetTempPath(), StringLookup.LookupString(-1667698266)));
        }
        // The folder is created before tryFinally is set up, so an exception from
        // CreateRandomFolder leaves no cleanup step pending.
        return TplPrimitives.tryFinally<Field[]>(new TempFolderFetchStep<TMessageId>(fetchContext, cancellationToken, messageSource, messageIds, tempFolder), new TempFolderCleanup(tempFolder));
    }

    /// <summary>
    /// Runs FetchFieldsStep, which holds the service factory, the fetch context and the token, as a
    /// Task.
    /// </summary>
    internal static Task<Field[]> FetchFieldsAsync<TFolder, TMessageId, TMessage>(IEmailServiceFactory<TFolder, TMessageId, TMessage> source, AfterFetchContext fetchContext, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new FetchFieldsStep<TFolder, TMessageId, TMessage>(source, fetchContext, cancellationToken));
    }

    /// <summary>
    /// Runs EvaluationFieldsStep under tryFinally. ContextDisposeStep, built around the same
    /// gmailFactory, runs afterwards whether the field fetch succeeds or throws.
    /// </summary>
    internal static Ply<Field[]> FetchFieldsFromResult(EvaluationContext context, AfterFetchContext fetchContext, GmailEmailServiceFactory gmailFactory)
    {
        return TplPrimitives.tryFinally<Field[]>(new EvaluationFieldsStep(context, fetchContext, gmailFactory), new ContextDisposeStep(gmailFactory));
    }

    /// <summary>
    /// Same pattern as FetchFieldsFromResult: GenericConnectorFieldsStep runs, then
    /// ResultDisposeStep, built around the same imapSource, runs on success or failure.
    /// </summary>
    internal static Ply<Field[]> FetchFieldsFromFolder(EvaluationContext context, AfterFetchContext fetchContext, ImapFolderSource imapSource)
    {
        return TplPrimitives.tryFinally<Field[]>(new GenericConnectorFieldsStep(context, fetchContext, imapSource), new ResultDisposeStep(imapSource));
    }

    /// <summary>
    /// Wraps the fields into an ActionResult through action.NewFields, with empty file and warning
    /// arrays and null as the last argument. The Ply is already completed.
    /// </summary>
    internal static Ply<ActionResult> ToActionResult(FetchEmailAction action, Field[] fields)
    {
        return new Ply<ActionResult>(new ActionResult(action.NewFields(fields), Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    /// <summary>
    /// Entry point for running the fetch-email action as a Task; the work starts in
    /// FetchEmailActionStep.
    /// </summary>
    internal static Task<ActionResult> ExecuteFetchEmailAsync(EvaluationContext context, FetchEmailAction action)
    {
        return TplPrimitives.runAsTask(new FetchEmailActionStep(context, action));
    }

    /// <summary>
    /// Step behind FetchAttachmentsAsync. Invoke reads the attachment options into two shared
    /// flags, checks that a target folder exists when options are set, and hands off to
    /// GuardedCombineStep.
    /// </summary>
    [Serializable]
    internal sealed class AttachmentFetchStep<T0> : FSharpFunc<Unit, Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>>
    {
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public FSharpOption<string> targetFolder;
        public AfterFetchContext fetchContext;
        public T0[] messageIds;
        [DebuggerNonUserCode()]
        internal AttachmentFetchStep(CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, FSharpOption<string> targetFolder, AfterFetchContext fetchContext, T0[] messageIds)
        {
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.targetFolder = targetFolder;
            this.fetchContext = fetchContext;
            this.messageIds = messageIds;
        }
        public override Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> Invoke(Unit unit)
        {
            // FSharpRef cells are passed by reference to GuardedCombineStep and GuardedFetchStep,
            // so all three steps see the same flag values.
            FSharpRef<bool> folderPresent = new FSharpRef<bool>(false);
            FSharpRef<bool> keepFolder = new FSharpRef<bool>(false);
            FSharpOption<FetchOptions> options = this.fetchContext.AttachmentOptions;
            // None gives false for both flags. Some sets folderPresent to true and copies the
            // options' Enabled value into keepFolder.
            if (options == null)
            {
                folderPresent.contents = false;
                keepFolder.contents = false;
            }
            else
            {
                folderPresent.contents = true;
                keepFolder.contents = options.Value.Enabled;
            }
            // When attachment options exist, a folder to download into is required; its absence is
            // reported through systemfail before any fetch starts.
            if (folderPresent.contents && this.targetFolder == null)
            {
                systemfail<Unit>(StringLookup.LookupString(-1667698558));
            }
            // Combining with zero delays building the guarded fetch until this point in the chain
            // actually runs.
            return TplPrimitives.combine<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>(Ply.TplPrimitives.zero, new GuardedCombineStep<T0>(this.cancellationToken, this.messageSource, this.targetFolder, this.messageIds, folderPresent, keepFolder));
        }
    }

    [Serializable]
    internal sealed partial class ConnectorFetchStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the evaluation context and fetch context that are passed to
        /// FetchFieldsFromService along with the Exchange source.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        [DebuggerNonUserCode()]
        internal ConnectorFetchStep(EvaluationContext context, AfterFetchContext fetchContext, ExchangeFolderSource exchangeSource)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.exchangeSource = exchangeSource;
        }
        /// <summary>
        /// ExchangeFieldsStep runs this inside tryFinally, so ConnectorDisposeStep for the same
        /// source follows whatever this returns or throws.
        /// </summary>
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.FetchFieldsFromService(this.context, this.fetchContext, this.exchangeSource);
        }
    }

    [Serializable]
    internal sealed partial class MessageLookupFunc<T0> : FSharpFunc<T0, Task<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>>
    {
        /// <summary>
        /// Captures what a per-message lookup needs: the shared token, the fetcher, the optional
        /// download folder, and the two flags that match RunFetchAttachmentsAsync's useFolder and
        /// skipFolderCheck parameters.
        /// </summary>
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public FSharpOption<string> folderPath;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool useFolder;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool skipFolderCheck;
        [DebuggerNonUserCode()]
        internal MessageLookupFunc(CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, FSharpOption<string> folderPath, bool useFolder, bool skipFolderCheck)
        {
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.folderPath = folderPath;
            this.useFolder = useFolder;
            this.skipFolderCheck = skipFolderCheck;
        }
    }

    [Serializable]
    internal sealed partial class AwaitedFetchStep<T0> : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds the contexts and fetcher together with saveAwaiter, which waits on a task
        /// producing the (fetched entries, ids) pair, the shape FetchAttachmentsAsync returns.
        /// </summary>
        public AfterFetchContext fetchContext;
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> saveAwaiter;
        [DebuggerNonUserCode()]
        internal AwaitedFetchStep(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, TaskAwaiter<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> saveAwaiter)
        {
            this.fetchContext = fetchContext;
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.saveAwaiter = saveAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class FieldsAwaiterStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// The only state is the awaiter of a pending Field[] task.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> fieldsAwaiter;
        [DebuggerNonUserCode()]
        internal FieldsAwaiterStep(TaskAwaiter<Field[]> fieldsAwaiter)
        {
            this.fieldsAwaiter = fieldsAwaiter;
        }
    }

    /// <summary>
    /// First step of ExecuteFetchEmailAsync. It checks cancellation, resolves which of the three
    /// connector kinds the action uses, and builds the fetch context. When attachments are
    /// configured, it checks the destination folder before any messages are fetched. The rest is
    /// handed to ActionFetchStep.
    /// </summary>
    [Serializable]
    internal sealed class FetchEmailActionStep : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext context;
        public FetchEmailAction action;
        [DebuggerNonUserCode()]
        internal FetchEmailActionStep(EvaluationContext context, FetchEmailAction action)
        {
            this.context = context;
            this.action = action;
        }
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            // Checking first means a cancelled evaluation never resolves a connector or touches
            // the file system.
            this.context.CancellationToken.ThrowIfCancellationRequested();
            // Clears the cached time zone data held by TimeZoneInfo, so later conversions read the
            // current system settings.
            TimeZoneInfo.ClearCachedData();
            // The connector comes back as a three-way choice; ActionFetchStep receives it
            // unchanged and branches on it.
            FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connectorChoice = this.context.RequireConnector<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>(this.action);
            AfterFetchContext fetchContext = AfterFetchContext.FromAction(this.action);
            // The folder in Filter is checked up front, so a bad destination fails before any
            // messages are downloaded, not after.
            if (fetchContext.AttachmentOptions != null)
            {
                FileSystemUtil.CheckFolder(fetchContext.AttachmentOptions.Value.Filter, true);
            }
            return TplPrimitives.combine<ActionResult>(Ply.TplPrimitives.zero, new ActionFetchStep(this.context, this.action, connectorChoice, fetchContext));
        }
    }

    [Serializable]
    internal sealed partial class MessageIdAttachmentLookup<T0> : FSharpFunc<Unit, Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>>
    {
        /// <summary>
        /// Holds a message id, a file name, and the awaiter for an optional (message, files)
        /// result, which is the input shape of BuildAttachmentEntry.
        /// </summary>
        public T0 messageId;
        public string fileName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> attachmentAwaiter;
        [DebuggerNonUserCode()]
        internal MessageIdAttachmentLookup(T0 messageId, string fileName, TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> attachmentAwaiter)
        {
            this.messageId = messageId;
            this.fileName = fileName;
            this.attachmentAwaiter = attachmentAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class GenericConnectorFieldsStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the contexts passed to FetchFieldsFromService together with the IMAP folder
        /// source.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        [DebuggerNonUserCode()]
        internal GenericConnectorFieldsStep(EvaluationContext context, AfterFetchContext fetchContext, ImapFolderSource imapSource)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.imapSource = imapSource;
        }
        /// <summary>
        /// FetchFieldsFromFolder wraps this step in tryFinally with ResultDisposeStep for the same
        /// imapSource.
        /// </summary>
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.FetchFieldsFromService(this.context, this.fetchContext, this.imapSource);
        }
    }

    [Serializable]
    internal sealed partial class SavedAttachmentsStep<T0> : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// State for the field step that FetchFieldsWithCleanup runs under tryWith. savedFiles is
        /// the same array that RethrowWithCleanup uses for rollback if this step fails.
        /// </summary>
        public AfterFetchContext fetchContext;
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public T0[] messageIds;
        public Tuple<FetchedMessage, AttachmentResult>[] savedFiles;
        [DebuggerNonUserCode()]
        internal SavedAttachmentsStep(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, T0[] messageIds, Tuple<FetchedMessage, AttachmentResult>[] savedFiles)
        {
            this.fetchContext = fetchContext;
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.messageIds = messageIds;
            this.savedFiles = savedFiles;
        }
    }

    [Serializable]
    internal sealed partial class ResultMapStep<T0, T1> : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds the contexts, a finder typed IMessagesFinder&lt;T0, T1&gt;, the fetcher, and the
        /// awaiter of a pending T0 value.
        /// </summary>
        public AfterFetchContext fetchContext;
        public CancellationToken cancellationToken;
        public IMessagesFinder<T0, T1> binding;
        public IMessageFetcher<T1> messageSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<T0> lookupAwaiter;
        [DebuggerNonUserCode()]
        internal ResultMapStep(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessagesFinder<T0, T1> binding, IMessageFetcher<T1> messageSource, TaskAwaiter<T0> lookupAwaiter)
        {
            this.fetchContext = fetchContext;
            this.cancellationToken = cancellationToken;
            this.binding = binding;
            this.messageSource = messageSource;
            this.lookupAwaiter = lookupAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class EvaluationFieldsStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the contexts passed to FetchFieldsFromService together with the gmailFactory.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        [DebuggerNonUserCode()]
        internal EvaluationFieldsStep(EvaluationContext context, AfterFetchContext fetchContext, GmailEmailServiceFactory gmailFactory)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.gmailFactory = gmailFactory;
        }
        /// <summary>
        /// FetchFieldsFromResult wraps this step in tryFinally with ContextDisposeStep for the same
        /// factory.
        /// </summary>
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.FetchFieldsFromService(this.context, this.fetchContext, this.gmailFactory);
        }
    }

    [Serializable]
    internal sealed partial class ChooseAwaiterStep<T0> : FSharpFunc<Unit, Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>>
    {
        /// <summary>
        /// Awaits an array of per-message optional entries, the shape UnzipFetchedAttachments takes
        /// as input.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[]> awaiter;
        [DebuggerNonUserCode()]
        internal ChooseAwaiterStep(TaskAwaiter<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[]> awaiter)
        {
            this.awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed partial class SingleMessageStep<T0> : FSharpFunc<Unit, Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>>
    {
        /// <summary>
        /// State for RunFetchAttachmentsAsync's folder branch. That caller fills the useFolder slot
        /// with its skipFolderCheck argument.
        /// </summary>
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public FSharpOption<string> folderPath;
        public bool useFolder;
        public T0 messageId;
        [DebuggerNonUserCode()]
        internal SingleMessageStep(CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, FSharpOption<string> folderPath, bool useFolder, T0 messageId)
        {
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.folderPath = folderPath;
            this.useFolder = useFolder;
            this.messageId = messageId;
        }
    }

    [Serializable]
    internal sealed partial class EmailConnectorFieldsStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the contexts and the EmailDataConnector chosen by RequireConnector.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        public EmailDataConnector connector;
        [DebuggerNonUserCode()]
        internal EmailConnectorFieldsStep(EvaluationContext context, AfterFetchContext fetchContext, EmailDataConnector connector)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.connector = connector;
        }
    }

    /// <summary>
    /// Failure handler for FetchFieldsWithCleanup. It collects the AttachmentResult of every saved
    /// message, deletes them best-effort through DeleteSavedResults, and then rethrows the original
    /// exception.
    /// </summary>
    [Serializable]
    internal sealed class RethrowWithCleanup : FSharpFunc<Exception, Ply<Field[]>>
    {
        public Tuple<FetchedMessage, AttachmentResult>[] savedResults;
        [DebuggerNonUserCode()]
        internal RethrowWithCleanup(Tuple<FetchedMessage, AttachmentResult>[] savedResults)
        {
            this.savedResults = savedResults;
        }
        public override Ply<Field[]> Invoke(Exception error)
        {
            // A null array here would mean SaveAllAttachments returned nothing to roll back, which
            // is treated as an argument error.
            if (this.savedResults == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            AttachmentResult[] results = new AttachmentResult[this.savedResults.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = this.savedResults[i].Item2;
            }
            AttachmentFetchFlows.DeleteSavedResults(results);
            // ExceptionDispatchInfo rethrows the original exception with its stack trace intact,
            // so callers see where the field step failed, not this handler. The return below is
            // never reached and only satisfies the return type.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return new Ply<Field[]>(null);
        }
    }

    [Serializable]
    internal sealed partial class FetchFieldsStep<T0, T1, T2> : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds the email service factory, the fetch context and the token that FetchFieldsAsync
        /// starts with.
        /// </summary>
        public IEmailServiceFactory<T0, T1, T2> source;
        public AfterFetchContext fetchContext;
        public CancellationToken cancellationToken;
        [DebuggerNonUserCode()]
        internal FetchFieldsStep(IEmailServiceFactory<T0, T1, T2> source, AfterFetchContext fetchContext, CancellationToken cancellationToken)
        {
            this.source = source;
            this.fetchContext = fetchContext;
            this.cancellationToken = cancellationToken;
        }
    }

    [Serializable]
    internal sealed partial class GmailFieldsStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the contexts and the GmailDataConnector chosen by RequireConnector.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        public GmailDataConnector connector;
        [DebuggerNonUserCode()]
        internal GmailFieldsStep(EvaluationContext context, AfterFetchContext fetchContext, GmailDataConnector connector)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.connector = connector;
        }
    }

    [Serializable]
    internal sealed partial class GuardedFetchStep<T0> : FSharpFunc<Unit, Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>>
    {
        /// <summary>
        /// Body that GuardedCombineStep runs under tryWith. The folderPresent and keepFolder cells
        /// are the same objects that AttachmentFetchStep filled in.
        /// </summary>
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public FSharpOption<string> folderPath;
        public T0[] messageIds;
        public FSharpRef<bool> folderPresent;
        public FSharpRef<bool> keepFolder;
        [DebuggerNonUserCode()]
        internal GuardedFetchStep(CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, FSharpOption<string> folderPath, T0[] messageIds, FSharpRef<bool> folderPresent, FSharpRef<bool> keepFolder)
        {
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.folderPath = folderPath;
            this.messageIds = messageIds;
            this.folderPresent = folderPresent;
            this.keepFolder = keepFolder;
        }
    }

    [Serializable]
    internal sealed partial class SingleAttachmentStep<T0> : FSharpFunc<Unit, Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>>
    {
        /// <summary>
        /// State for RunFetchAttachmentsAsync's non-folder branch: only the token, the fetcher and
        /// the id.
        /// </summary>
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public T0 messageId;
        [DebuggerNonUserCode()]
        internal SingleAttachmentStep(CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, T0 messageId)
        {
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.messageId = messageId;
        }
    }

    [Serializable]
    internal sealed partial class FieldsAwaitStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds only the awaiter of a pending Field[] task.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> fieldsAwaiter;
        [DebuggerNonUserCode()]
        internal FieldsAwaitStep(TaskAwaiter<Field[]> fieldsAwaiter)
        {
            this.fieldsAwaiter = fieldsAwaiter;
        }
    }

    /// <summary>
    /// Adapts the deduplicator from Sanitizer.createFilenameDeduplicator into the mapper type that
    /// CopyAttachmentsWithRename expects. Each call forwards to the wrapped function, so whatever
    /// state it keeps carries across all messages in one SaveAllAttachments call.
    /// </summary>
    [Serializable]
    internal sealed class DeduplicatedNameMapper : FSharpFunc<string, string>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<string, string> innerNameMapper;
        [DebuggerNonUserCode()]
        internal DeduplicatedNameMapper(FSharpFunc<string, string> innerNameMapper)
        {
            this.innerNameMapper = innerNameMapper;
        }
        public override string Invoke(string fileName)
        {
            return this.innerNameMapper.Invoke(fileName);
        }
    }

    [Serializable]
    internal sealed partial class ArrayAwaitFieldsStep<T0> : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds the contexts, the fetcher, and the awaiter of a pending array of message ids.
        /// </summary>
        public AfterFetchContext fetchContext;
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<T0[]> messagesAwaiter;
        [DebuggerNonUserCode()]
        internal ArrayAwaitFieldsStep(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, TaskAwaiter<T0[]> messagesAwaiter)
        {
            this.fetchContext = fetchContext;
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.messagesAwaiter = messagesAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class ContextDisposeStep : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Built around the gmailFactory so that FetchFieldsFromResult can run it after the field
        /// fetch finishes.
        /// </summary>
        [DebuggerNonUserCode()]
        internal ContextDisposeStep(GmailEmailServiceFactory gmailFactory)
        {
            this.gmailFactory = gmailFactory;
        }
    }

    /// <summary>
    /// Chooser for ArrayModule.Choose that returns each entry unchanged, so Some entries are kept
    /// and None entries are dropped.
    /// </summary>
    [Serializable]
    internal sealed class IdentityOptionMapper<T0> : FSharpFunc<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>, FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>
    {
        [DebuggerNonUserCode()]
        internal IdentityOptionMapper()
        {
        }

        /// <summary>
        /// A static readonly field of a generic class exists once per type argument, so every call
        /// with the same id type reuses this instance.
        /// </summary>
        internal static readonly IdentityOptionMapper<T0> Instance = new IdentityOptionMapper<T0>();
        public override FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>> Invoke(FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>> entry)
        {
            return entry;
        }
    }

    [Serializable]
    internal sealed partial class OptionalFileIdStep<T0> : FSharpFunc<Unit, Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>>
    {
        /// <summary>
        /// Holds a message id and the awaiter for an optional message, the input shape of
        /// BuildEntryFromKey.
        /// </summary>
        public T0 messageId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<FSharpOption<FetchedMessage>> lookupAwaiter;
        [DebuggerNonUserCode()]
        internal OptionalFileIdStep(T0 messageId, TaskAwaiter<FSharpOption<FetchedMessage>> lookupAwaiter)
        {
            this.messageId = messageId;
            this.lookupAwaiter = lookupAwaiter;
        }
    }

    /// <summary>
    /// Field step for the Exchange connector. It creates a folder source bound to the evaluation's
    /// token, then runs ConnectorFetchStep under tryFinally so that ConnectorDisposeStep for that
    /// source follows on success or failure.
    /// </summary>
    [Serializable]
    internal sealed class ExchangeFieldsStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        public ExchangeDataConnector connector;
        [DebuggerNonUserCode()]
        internal ExchangeFieldsStep(EvaluationContext context, AfterFetchContext fetchContext, ExchangeDataConnector connector)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.connector = connector;
        }
        public override Ply<Field[]> Invoke(Unit unit)
        {
            // The source is created before tryFinally, so if Create throws, there is no source and
            // no dispose step to run.
            ExchangeFolderSource exchangeSource = ExchangeFolderSource.Create(this.connector, this.context.CancellationToken);
            return TplPrimitives.tryFinally<Field[]>(new ConnectorFetchStep(this.context, this.fetchContext, exchangeSource), new ConnectorDisposeStep(exchangeSource));
        }
    }

    /// <summary>
    /// Pass-through mapper used when no renaming is needed; every file name comes back as given.
    /// </summary>
    [Serializable]
    internal sealed class IdentityNameMapper : FSharpFunc<string, string>
    {
        [DebuggerNonUserCode()]
        internal IdentityNameMapper()
        {
        }

        internal static readonly IdentityNameMapper Instance = new IdentityNameMapper();
        public override string Invoke(string fileName)
        {
            return fileName;
        }
    }

    [Serializable]
    internal sealed partial class TempFolderFetchStep<T0> : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// State for the step that FetchFieldsInTempFolder runs under tryFinally. folderPath is the
        /// optional temp folder that TempFolderCleanup later deletes.
        /// </summary>
        public AfterFetchContext fetchContext;
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public T0[] messageIds;
        public FSharpOption<string> folderPath;
        [DebuggerNonUserCode()]
        internal TempFolderFetchStep(AfterFetchContext fetchContext, CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, T0[] messageIds, FSharpOption<string> folderPath)
        {
            this.fetchContext = fetchContext;
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.messageIds = messageIds;
            this.folderPath = folderPath;
        }
    }

    [Serializable]
    internal sealed partial class AwaitedConnectorStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the contexts and an awaiter for a pending GmailEmailServiceFactory.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        [DebuggerNonUserCode()]
        internal AwaitedConnectorStep(EvaluationContext context, AfterFetchContext fetchContext, TaskAwaiter<GmailEmailServiceFactory> factoryAwaiter)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.factoryAwaiter = factoryAwaiter;
        }
    }

    /// <summary>
    /// Rethrows a captured exception when run, keeping its original stack trace. Wrapping the throw
    /// in a step lets it take place inside the Ply chain after FetchErrorCleanup's deletion. The
    /// return is never reached.
    /// </summary>
    [Serializable]
    internal sealed class RethrowFetchError<T0> : FSharpFunc<Unit, Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>>
    {
        public Exception error;
        [DebuggerNonUserCode()]
        internal RethrowFetchError(Exception error)
        {
            this.error = error;
        }
        public override Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> Invoke(Unit unit)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(this.error).Throw();
            return new Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>(null);
        }
    }

    /// <summary>
    /// Builds the guarded fetch at the moment it runs, not when AttachmentFetchStep is invoked.
    /// </summary>
    [Serializable]
    internal sealed class GuardedCombineStep<T0> : FSharpFunc<Unit, Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>>
    {
        public CancellationToken cancellationToken;
        public IMessageFetcher<T0> messageSource;
        public FSharpOption<string> folderPath;
        public T0[] messageIds;
        public FSharpRef<bool> folderPresent;
        public FSharpRef<bool> keepFolder;
        [DebuggerNonUserCode()]
        internal GuardedCombineStep(CancellationToken cancellationToken, IMessageFetcher<T0> messageSource, FSharpOption<string> folderPath, T0[] messageIds, FSharpRef<bool> folderPresent, FSharpRef<bool> keepFolder)
        {
            this.cancellationToken = cancellationToken;
            this.messageSource = messageSource;
            this.folderPath = folderPath;
            this.messageIds = messageIds;
            this.folderPresent = folderPresent;
            this.keepFolder = keepFolder;
        }
        public override Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> Invoke(Unit unit)
        {
            // The handler gets the same folderPath as the body, so a failure in the fetch deletes
            // the folder that the fetch was downloading into.
            return TplPrimitives.tryWith<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>(new GuardedFetchStep<T0>(this.cancellationToken, this.messageSource, this.folderPath, this.messageIds, this.folderPresent, this.keepFolder), new FetchErrorCleanup<T0>(this.folderPath));
        }
    }

    [Serializable]
    internal sealed partial class ConnectorDisposeStep : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Built around the ExchangeFolderSource so that ExchangeFieldsStep can run it after the
        /// field fetch finishes.
        /// </summary>
        [DebuggerNonUserCode()]
        internal ConnectorDisposeStep(ExchangeFolderSource exchangeSource)
        {
            this.exchangeSource = exchangeSource;
        }
    }

    /// <summary>
    /// Finally step for FetchFieldsInTempFolder that deletes the temp folder and everything in it.
    /// </summary>
    [Serializable]
    internal sealed class TempFolderCleanup : FSharpFunc<Unit, Unit>
    {
        public FSharpOption<string> folder;
        [DebuggerNonUserCode()]
        internal TempFolderCleanup(FSharpOption<string> folder)
        {
            this.folder = folder;
        }
        /// <summary>
        /// Errors from Directory.Delete are swallowed so that a failed cleanup never replaces the
        /// fetch's own result or exception. The null returned is F#'s unit value.
        /// </summary>
        public override Unit Invoke(Unit unit)
        {
            if (this.folder != null)
            {
                try
                {
                    Directory.Delete(this.folder.Value, true);
                }
                catch (Exception)
                {
                }
                return null;
            }
            return null;
        }
    }

    [Serializable]
    internal sealed partial class ResultDisposeStep : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Built around the ImapFolderSource so that FetchFieldsFromFolder can run it after the
        /// field fetch finishes.
        /// </summary>
        [DebuggerNonUserCode()]
        internal ResultDisposeStep(ImapFolderSource imapSource)
        {
            this.imapSource = imapSource;
        }
    }

    [Serializable]
    internal sealed partial class ActionFetchStep : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Carries the action, the resolved connector choice and the fetch context from
        /// FetchEmailActionStep to the next step.
        /// </summary>
        public EvaluationContext context;
        public FetchEmailAction action;
        public FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connectorChoice;
        public AfterFetchContext fetchContext;
        [DebuggerNonUserCode()]
        internal ActionFetchStep(EvaluationContext context, FetchEmailAction action, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connectorChoice, AfterFetchContext fetchContext)
        {
            this.context = context;
            this.action = action;
            this.connectorChoice = connectorChoice;
            this.fetchContext = fetchContext;
        }
    }

    /// <summary>
    /// Failure handler for the guarded attachment fetch. When a download folder was given, it
    /// deletes that folder recursively before the original exception is rethrown through
    /// RethrowFetchError.
    /// </summary>
    [Serializable]
    internal sealed class FetchErrorCleanup<T0> : FSharpFunc<Exception, Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>>
    {
        public FSharpOption<string> folderPath;
        [DebuggerNonUserCode()]
        internal FetchErrorCleanup(FSharpOption<string> folderPath)
        {
            this.folderPath = folderPath;
        }
        public override Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> Invoke(Exception error)
        {
            if (this.folderPath != null)
            {
                Directory.Delete(this.folderPath.Value, true);
            }
            // Sequencing the rethrow after zero keeps the throw inside the Ply chain, so it comes
            // after the folder deletion above.
            return TplPrimitives.combine<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>(Ply.TplPrimitives.zero, new RethrowFetchError<T0>(error));
        }
    }

    [Serializable]
    internal sealed partial class AwaitedFieldsResult : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds only the awaiter of a pending Field[] task.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> pendingFields;
        [DebuggerNonUserCode()]
        internal AwaitedFieldsResult(TaskAwaiter<Field[]> pendingFields)
        {
            this.pendingFields = pendingFields;
        }
    }

    [Serializable]
    internal sealed partial class CachedFieldsStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Holds an already computed Field[] together with the awaiter of a task that has no
        /// result.
        /// </summary>
        public Field[] fields;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter pendingAwaiter;
        [DebuggerNonUserCode()]
        internal CachedFieldsStep(Field[] fields, TaskAwaiter pendingAwaiter)
        {
            this.fields = fields;
            this.pendingAwaiter = pendingAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class ResultFetchStep : FSharpFunc<Unit, Ply<Field[]>>
    {
        /// <summary>
        /// Captures the contexts and an awaiter for a pending ImapFolderSource.
        /// </summary>
        public EvaluationContext context;
        public AfterFetchContext fetchContext;
        [DebuggerNonUserCode()]
        internal ResultFetchStep(EvaluationContext context, AfterFetchContext fetchContext, TaskAwaiter<ImapFolderSource> sourceAwaiter)
        {
            this.context = context;
            this.fetchContext = fetchContext;
            this.sourceAwaiter = sourceAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class FetchEmailActionResult : FSharpFunc<Unit, Ply<ActionResult>>
    {
        /// <summary>
        /// Holds the action and the awaiter for its fields, the two inputs ToActionResult needs.
        /// </summary>
        public FetchEmailAction action;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> fieldsAwaiter;
        [DebuggerNonUserCode()]
        internal FetchEmailActionResult(FetchEmailAction action, TaskAwaiter<Field[]> fieldsAwaiter)
        {
            this.action = action;
            this.fieldsAwaiter = fieldsAwaiter;
        }
    }
}
