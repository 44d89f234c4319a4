// The Invoke bodies, and the fields their constructors set, of the fetch-e-mail step closures
// declared in AttachmentFetchFlows.cs, with FetchFieldsFromService, which three of them call.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Engine;
using Morph.CSContracts.DataContracts;
using Morph.Engine.Email;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

#nullable disable

internal static partial class AttachmentFetchFlows
{
    /// <summary>
    /// Opens every service the factory hands out, fetches the messages and builds the result
    /// fields. The caller disposes the factory.
    /// </summary>
    internal static Ply<Field[]> FetchFieldsFromService<TFolder, TMessageId, TMessage>(EvaluationContext context, AfterFetchContext fetchContext, IEmailServiceFactory<TFolder, TMessageId, TMessage> source)
    {
        TaskAwaiter<Field[]> awaiter = FetchFieldsAsync(source, fetchContext, context.CancellationToken).GetAwaiter();
        return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new FieldsAwaitStep(awaiter));
    }

    /// <summary>
    /// Fetches the messages one after another: a mail connection serves one request at a time.
    /// </summary>
    internal static async Task<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[]> FetchEachMessageAsync<T0>(T0[] messageIds, FSharpFunc<T0, Task<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>> lookup)
    {
        var results = new FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[messageIds.Length];
        for (int i = 0; i < messageIds.Length; i++)
        {
            results[i] = await lookup.Invoke(messageIds[i]).ConfigureAwait(false);
        }
        return results;
    }

    internal sealed partial class ConnectorFetchStep
    {
        public ExchangeFolderSource exchangeSource;
    }

    internal sealed partial class ConnectorDisposeStep
    {
        public ExchangeFolderSource exchangeSource;

        public override Unit Invoke(Unit unit)
        {
            ((IDisposable)this.exchangeSource).Dispose();
            return null;
        }
    }

    internal sealed partial class EvaluationFieldsStep
    {
        public GmailEmailServiceFactory gmailFactory;
    }

    internal sealed partial class ContextDisposeStep
    {
        public GmailEmailServiceFactory gmailFactory;

        public override Unit Invoke(Unit unit)
        {
            ((IDisposable)this.gmailFactory).Dispose();
            return null;
        }
    }

    internal sealed partial class GenericConnectorFieldsStep
    {
        public ImapFolderSource imapSource;
    }

    internal sealed partial class ResultDisposeStep
    {
        public ImapFolderSource imapSource;

        public override Unit Invoke(Unit unit)
        {
            ((IDisposable)this.imapSource).Dispose();
            return null;
        }
    }

    internal sealed partial class MessageLookupFunc<T0>
    {
        public override Task<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> Invoke(T0 messageId)
        {
            return AttachmentFetchFlows.RunFetchAttachmentsAsync(this.cancellationToken, this.messageSource, this.folderPath, this.useFolder, this.skipFolderCheck, messageId);
        }
    }

    internal sealed partial class AwaitedFetchStep<T0>
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]> fetched = this.saveAwaiter.GetResult();
            return AttachmentFetchFlows.FetchFieldsWithCleanup(this.fetchContext, this.cancellationToken, this.messageSource, fetched.Item1, fetched.Item2);
        }
    }

    internal sealed partial class FieldsAwaiterStep
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return TplPrimitives.ret<Field[]>(this.fieldsAwaiter.GetResult());
        }
    }

    internal sealed partial class FieldsAwaitStep
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return TplPrimitives.ret<Field[]>(this.fieldsAwaiter.GetResult());
        }
    }

    internal sealed partial class AwaitedFieldsResult
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return TplPrimitives.ret<Field[]>(this.pendingFields.GetResult());
        }
    }

    internal sealed partial class MessageIdAttachmentLookup<T0>
    {
        public override Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.BuildAttachmentEntry(this.messageId, this.fileName, this.attachmentAwaiter.GetResult());
        }
    }

    internal sealed partial class OptionalFileIdStep<T0>
    {
        public override Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.BuildEntryFromKey(this.messageId, this.lookupAwaiter.GetResult());
        }
    }

    internal sealed partial class SingleMessageStep<T0>
    {
        /// <summary>
        /// Downloads one message with its attachments into a new folder of its own under
        /// folderPath; the folder's name is the name the message's attachments are saved under in
        /// separate-folder mode.
        /// </summary>
        public override Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> Invoke(Unit unit)
        {
            string messageFolder = Morph.CSContracts.Util.FileSystemUtil.CreateRandomFolder(this.folderPath.Value, string.Empty);
            TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>> awaiter = this.messageSource.FetchMessageAndStoreAttachmentsAsync(this.messageId, messageFolder, this.useFolder, this.cancellationToken).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>.Await<TaskAwaiter<FSharpOption<Tuple<FetchedMessage, string[]>>>, FSharpOption<Tuple<FetchedMessage, string[]>>>(ref awaiter, new MessageIdAttachmentLookup<T0>(this.messageId, messageFolder, awaiter));
        }
    }

    internal sealed partial class SingleAttachmentStep<T0>
    {
        public override Ply<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<FetchedMessage>> awaiter = this.messageSource.FetchMessageAsync(this.messageId, this.cancellationToken).GetAwaiter();
            return TplPrimitives.Binder<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>>.Await<TaskAwaiter<FSharpOption<FetchedMessage>>, FSharpOption<FetchedMessage>>(ref awaiter, new OptionalFileIdStep<T0>(this.messageId, awaiter));
        }
    }

    internal sealed partial class GuardedFetchStep<T0>
    {
        /// <summary>
        /// Attachments are downloaded only when the action saves them (folderPresent); the second
        /// flag goes to the fetcher as the one that also keeps inline images.
        /// </summary>
        public override Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> Invoke(Unit unit)
        {
            MessageLookupFunc<T0> lookup = new MessageLookupFunc<T0>(this.cancellationToken, this.messageSource, this.folderPath, this.folderPresent.contents, this.keepFolder.contents);
            TaskAwaiter<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[]> awaiter = AttachmentFetchFlows.FetchEachMessageAsync(this.messageIds, lookup).GetAwaiter();
            return TplPrimitives.Binder<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>.Await<TaskAwaiter<FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[]>, FSharpOption<Tuple<T0, Tuple<FetchedMessage, FSharpOption<AttachmentSource>>>>[]>(ref awaiter, new ChooseAwaiterStep<T0>(awaiter));
        }
    }

    internal sealed partial class ChooseAwaiterStep<T0>
    {
        public override Ply<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.UnzipFetchedAttachments(this.awaiter.GetResult());
        }
    }

    internal sealed partial class SavedAttachmentsStep<T0>
    {
        /// <summary>
        /// Builds the result fields, then runs the after-fetch work (mark read, delete ...) on the
        /// fetched messages; a failure of either rolls back the saved files.
        /// </summary>
        public override Ply<Field[]> Invoke(Unit unit)
        {
            Field[] fields = DatasetBuilder.BuildDataset(this.savedFiles, true, this.fetchContext.AttachmentOptions != null, this.cancellationToken);
            if (!this.fetchContext.FetchMessageId)
                fields = Array.FindAll(fields, field => field.Name != StringLookup.LookupString(-1667698007));
            TaskAwaiter awaiter = this.messageSource.AfterFetchAsync(this.messageIds, this.fetchContext, this.cancellationToken).GetAwaiter();
            return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter, Unit>(ref awaiter, new CachedFieldsStep(fields, awaiter));
        }
    }

    internal sealed partial class CachedFieldsStep
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            this.pendingAwaiter.GetResult();
            return TplPrimitives.ret<Field[]>(this.fields);
        }
    }

    internal sealed partial class TempFolderFetchStep<T0>
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            TaskAwaiter<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>> awaiter = AttachmentFetchFlows.FetchAttachmentsAsync<T0, T0>(this.cancellationToken, this.messageSource, this.folderPath, this.fetchContext, this.messageIds).GetAwaiter();
            return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>, Tuple<Tuple<FetchedMessage, FSharpOption<AttachmentSource>>[], T0[]>>(ref awaiter, new AwaitedFetchStep<T0>(this.fetchContext, this.cancellationToken, this.messageSource, awaiter));
        }
    }

    internal sealed partial class ArrayAwaitFieldsStep<T0>
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.FetchFieldsInTempFolder(this.fetchContext, this.cancellationToken, this.messageSource, this.messagesAwaiter.GetResult());
        }
    }

    internal sealed partial class FetchFieldsStep<T0, T1, T2>
    {
        /// <summary>
        /// Finds the action's folder, then the messages in it that pass the filter.
        /// </summary>
        public override Ply<Field[]> Invoke(Unit unit)
        {
            IFoldersService<T0> folders = this.source.CreateFoldersService();
            IMessagesFinder<T0, T1> finder = this.source.CreateMessagesFinder();
            IMessageFetcher<T1> fetcher = this.source.CreateMessagesFetcher();
            TaskAwaiter<T0> awaiter = folders.GetFolderByDefinition(this.cancellationToken, this.fetchContext.Folder).GetAwaiter();
            return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<T0>, T0>(ref awaiter, new ResultMapStep<T0, T1>(this.fetchContext, this.cancellationToken, finder, fetcher, awaiter));
        }
    }

    internal sealed partial class ResultMapStep<T0, T1>
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            T0 folder = this.lookupAwaiter.GetResult();
            TaskAwaiter<T1[]> awaiter = this.binding.FindMessages(folder, this.fetchContext.Filter, this.fetchContext.SearchMode, this.cancellationToken).GetAwaiter();
            return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<T1[]>, T1[]>(ref awaiter, new ArrayAwaitFieldsStep<T1>(this.fetchContext, this.cancellationToken, this.messageSource, awaiter));
        }
    }

    internal sealed partial class GmailFieldsStep
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            TaskAwaiter<GmailEmailServiceFactory> awaiter = GmailEmailServiceFactory.CreateAsync(this.context.CancellationToken, this.connector, this.fetchContext.Folder).GetAwaiter();
            return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<GmailEmailServiceFactory>, GmailEmailServiceFactory>(ref awaiter, new AwaitedConnectorStep(this.context, this.fetchContext, awaiter));
        }
    }

    internal sealed partial class AwaitedConnectorStep
    {
        public TaskAwaiter<GmailEmailServiceFactory> factoryAwaiter;

        public override Ply<Field[]> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.FetchFieldsFromResult(this.context, this.fetchContext, this.factoryAwaiter.GetResult());
        }
    }

    internal sealed partial class EmailConnectorFieldsStep
    {
        public override Ply<Field[]> Invoke(Unit unit)
        {
            TaskAwaiter<ImapFolderSource> awaiter = ImapFolderSource.OpenAsync(this.context.CancellationToken, this.context.RunSessionConfig.CertificateValidator, this.connector, this.fetchContext.Folder).GetAwaiter();
            return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<ImapFolderSource>, ImapFolderSource>(ref awaiter, new ResultFetchStep(this.context, this.fetchContext, awaiter));
        }
    }

    internal sealed partial class ResultFetchStep
    {
        public TaskAwaiter<ImapFolderSource> sourceAwaiter;

        public override Ply<Field[]> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.FetchFieldsFromFolder(this.context, this.fetchContext, this.sourceAwaiter.GetResult());
        }
    }

    internal sealed partial class ActionFetchStep
    {
        /// <summary>
        /// Each connector kind opens its own mail service; all three end in the same fields.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            FSharpFunc<Unit, Ply<Field[]>> fieldsStep;
            if (this.connectorChoice is FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of3 gmail)
            {
                fieldsStep = new GmailFieldsStep(this.context, this.fetchContext, gmail.Item);
            }
            else if (this.connectorChoice is FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of3 email)
            {
                fieldsStep = new EmailConnectorFieldsStep(this.context, this.fetchContext, email.Item);
            }
            else
            {
                fieldsStep = new ExchangeFieldsStep(this.context, this.fetchContext, ((FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of3)this.connectorChoice).Item);
            }
            TaskAwaiter<Field[]> awaiter = TplPrimitives.runAsTask<Field[]>(fieldsStep).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new FetchEmailActionResult(this.action, awaiter));
        }
    }

    internal sealed partial class FetchEmailActionResult
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return AttachmentFetchFlows.ToActionResult(this.action, this.fieldsAwaiter.GetResult());
        }
    }

}
