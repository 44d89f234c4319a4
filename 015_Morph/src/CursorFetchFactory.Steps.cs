// The steps of the e-mail cursor service (Morph/Engine/Email/EmailCursorService.cs): open the mail
// service of the trigger's connector, find the folder, read the messages received after the cursor
// (or within the window) and build the next cursor from the newest of them.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Ply;

internal static partial class CursorFetchFactory
{
    private static Ply<T> Await<T>(Task<T> task)
    {
        TaskAwaiter<T> awaiter = task.GetAwaiter();
        return TplPrimitives.Binder<T>.Await<TaskAwaiter<T>, T>(ref awaiter, FSharpFunc<Unit, Ply<T>>.FromConverter(_ => new Ply<T>(awaiter.GetResult())));
    }

    /// <summary>Runs the fetch on the mail service the connector opens; the service is closed after (also for the
    /// e-mail command, EmailWorkflows).</summary>
    internal static async Task<T> RunOnConnectorAsync<T>(CancellationToken cancellationToken, Morph.CSContracts.Network.ISslCertificateValidator certificateValidator, DataConnectorBase connector, EmailFolderDefinition folder, AsyncTasks.IFolderRunner<T> runner)
    {
        switch (connector)
        {
            case GmailDataConnector gmail:
                using (IDisposable factory = await GmailEmailServiceFactory.CreateAsync(cancellationToken, gmail, folder).ConfigureAwait(false))
                {
                    return await runner.Run((GmailEmailServiceFactory)factory).ConfigureAwait(false);
                }
            case EmailDataConnector email:
                using (IDisposable factory = await ImapFolderSource.OpenAsync(cancellationToken, certificateValidator, email, folder).ConfigureAwait(false))
                {
                    return await runner.Run((ImapFolderSource)factory).ConfigureAwait(false);
                }
            case ExchangeDataConnector exchange:
                using (IDisposable factory = ExchangeFolderSource.Create(exchange, cancellationToken))
                {
                    return await runner.Run((ExchangeFolderSource)factory).ConfigureAwait(false);
                }
            default:
                throw new NotSupportedException(connector.GetType().Name);
        }
    }

    /// <summary>
    /// The messages received after <paramref name="after"/> in the folder, newest first; the cursor
    /// stays at <paramref name="cursor"/> when there are none.
    /// </summary>
    private static async Task<FetchByCursorResult> FetchAfterAsync<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory, CancellationToken cancellationToken, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, DateTime after, DateTime cursor)
    {
        IFoldersService<TFolder> folders = factory.CreateFoldersService();
        IMessagesFinder<TFolder, TMessageId> finder = factory.CreateMessagesFinder();
        TFolder found = await folders.GetFolderByDefinition(cancellationToken, folder).ConfigureAwait(false);
        Tuple<TMessageId, DateTime>[] messages = await finder.FindMessagesWithReceivedDate(found, searchFilter.MessagesFilter, searchFilter.Attachments, factory.CreateMessagesFetcher(), MessagesSearchMode.NewAfterDateTime(after), cancellationToken).ConfigureAwait(false);
        return FetchByCursorAt(finder, cursor, messages.OrderByDescending(m => m.Item2).ToArray()).Result;
    }

    private sealed class InitialStateRunner : AsyncTasks.IFolderRunner<FetchByCursorResult>
    {
        internal EmailCursorService Service;
        internal CancellationToken Token;
        internal EmailFolderDefinition Folder;
        internal EmailTriggerFilters Filter;
        internal TimeSpan FetchWindow;

        public Task<FetchByCursorResult> Run<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory) => Service.FetchInitialStateCore(factory, Token, Folder, Filter, FetchWindow);
    }

    private sealed class NewMessagesRunner : AsyncTasks.IFolderRunner<FetchByCursorResult>
    {
        internal EmailCursorService Service;
        internal CancellationToken Token;
        internal EmailFolderDefinition Folder;
        internal EmailTriggerFilters Filter;
        internal DateTime LastMessageTimestamp;
        internal TimeSpan FetchWindow;

        public Task<FetchByCursorResult> Run<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory) => Service.FetchNewMessagesCore(factory, Token, Folder, Filter, LastMessageTimestamp, FetchWindow);
    }

    internal sealed class FetchContextCapture : FSharpFunc<Unit, Ply<FetchByCursorResult>>
    {
        private readonly EmailCursorService service;
        private readonly CancellationToken cancellationToken;
        private readonly DataConnectorBase connector;
        private readonly InitialStateRunner runner;

        internal FetchContextCapture(EmailCursorService service, CancellationToken cancellationToken, DataConnectorBase connector, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, TimeSpan fetchWindow)
        {
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.connector = connector;
            runner = new InitialStateRunner { Service = service, Token = cancellationToken, Folder = folder, Filter = searchFilter, FetchWindow = fetchWindow };
        }

        public override Ply<FetchByCursorResult> Invoke(Unit unit) => Await(RunOnConnectorAsync(cancellationToken, service.CertificateValidator, connector, runner.Folder, runner));
    }

    internal sealed class DataConnectorFetchContext : FSharpFunc<Unit, Ply<FetchByCursorResult>>
    {
        private readonly EmailCursorService service;
        private readonly CancellationToken cancellationToken;
        private readonly DataConnectorBase connector;
        private readonly NewMessagesRunner runner;

        internal DataConnectorFetchContext(EmailCursorService service, CancellationToken cancellationToken, DataConnectorBase connector, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, DateTime lastMessageTimestamp, TimeSpan fetchWindow)
        {
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.connector = connector;
            runner = new NewMessagesRunner { Service = service, Token = cancellationToken, Folder = folder, Filter = searchFilter, LastMessageTimestamp = lastMessageTimestamp, FetchWindow = fetchWindow };
        }

        public override Ply<FetchByCursorResult> Invoke(Unit unit) => Await(RunOnConnectorAsync(cancellationToken, service.CertificateValidator, connector, runner.Folder, runner));
    }

    /// <summary>The first poll: the messages of the last fetch window; with none the cursor is now.</summary>
    internal sealed class FetchWithMinInterval<TFolder, TMessageId, TMessageSimpleId> : FSharpFunc<Unit, Ply<FetchByCursorResult>>
    {
        private readonly IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory;
        private readonly CancellationToken cancellationToken;
        private readonly EmailFolderDefinition folder;
        private readonly EmailTriggerFilters searchFilter;
        private readonly TimeSpan fetchWindow;

        internal FetchWithMinInterval(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory, CancellationToken cancellationToken, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, TimeSpan fetchWindow)
        {
            this.factory = factory;
            this.cancellationToken = cancellationToken;
            this.folder = folder;
            this.searchFilter = searchFilter;
            this.fetchWindow = fetchWindow;
        }

        public override Ply<FetchByCursorResult> Invoke(Unit unit)
        {
            DateTime now = factory.CreateMessagesFinder().GetCurrentTime();
            return Await(FetchAfterAsync(factory, cancellationToken, folder, searchFilter, now - fetchWindow, now));
        }
    }

    /// <summary>A later poll: the messages after the cursor, but none older than the fetch window.</summary>
    internal sealed class FetchDeferredState<TFolder, TMessageId, TMessageSimpleId> : FSharpFunc<Unit, Ply<FetchByCursorResult>>
    {
        private readonly IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory;
        private readonly CancellationToken cancellationToken;
        private readonly EmailFolderDefinition folder;
        private readonly EmailTriggerFilters searchFilter;
        private readonly DateTime lastMessageTimestamp;
        private readonly TimeSpan fetchWindow;

        internal FetchDeferredState(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory, CancellationToken cancellationToken, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, DateTime lastMessageTimestamp, TimeSpan fetchWindow)
        {
            this.factory = factory;
            this.cancellationToken = cancellationToken;
            this.folder = folder;
            this.searchFilter = searchFilter;
            this.lastMessageTimestamp = lastMessageTimestamp;
            this.fetchWindow = fetchWindow;
        }

        public override Ply<FetchByCursorResult> Invoke(Unit unit)
        {
            DateTime windowStart = factory.CreateMessagesFinder().GetCurrentTime() - fetchWindow;
            DateTime after = lastMessageTimestamp > windowStart ? lastMessageTimestamp : windowStart;
            return Await(FetchAfterAsync(factory, cancellationToken, folder, searchFilter, after, lastMessageTimestamp));
        }
    }
}
