// The steps of the e-mail folder names service (Morph/Engine/Email/EmailFolderNamesService.cs): open
// the folder provider of the connector's mail service, then list its folder names or look one up.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email.Interfaces;
using Ply;

internal static class FolderNamesClosures
{
    private static Ply<T> Await<T>(Task<T> task)
    {
        TaskAwaiter<T> awaiter = task.GetAwaiter();
        return TplPrimitives.Binder<T>.Await<TaskAwaiter<T>, T>(ref awaiter, FSharpFunc<Unit, Ply<T>>.FromConverter(_ => new Ply<T>(awaiter.GetResult())));
    }

    /// <summary>The folder names of the connector's mailbox.</summary>
    internal sealed class ConnectorFolderNamesStep : FSharpFunc<Unit, Ply<IList<string>>>
    {
        private readonly EmailFolderNamesService service;
        private readonly CancellationToken cancellationToken;
        private readonly FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector;

        internal ConnectorFolderNamesStep(EmailFolderNamesService service, CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector)
        {
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.connector = connector;
        }

        public override Ply<IList<string>> Invoke(Unit unit) => Await(this.RunAsync());

        private async Task<IList<string>> RunAsync()
        {
            IProviderFolderNamesService provider = await this.service.ResolveProvider(this.cancellationToken, this.connector).ConfigureAwait(false);
            return await provider.GetAllFolderNames(this.cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Whether the connector's mailbox has a folder of the name.</summary>
    internal sealed class FolderExistsStep : FSharpFunc<Unit, Ply<bool>>
    {
        private readonly EmailFolderNamesService service;
        private readonly CancellationToken cancellationToken;
        private readonly FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector;
        private readonly string folderName;

        internal FolderExistsStep(EmailFolderNamesService service, CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector, string folderName)
        {
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.connector = connector;
            this.folderName = folderName;
        }

        public override Ply<bool> Invoke(Unit unit) => Await(this.RunAsync());

        private async Task<bool> RunAsync()
        {
            IProviderFolderNamesService provider = await this.service.ResolveProvider(this.cancellationToken, this.connector).ConfigureAwait(false);
            return await provider.IsFolderExists(this.cancellationToken, this.folderName).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The labels of a Gmail mailbox read through the Gmail driver (as the cursor service reads every Gmail mailbox),
    /// without a cancellation token.
    /// </summary>
    internal sealed class GmailDriverServiceFactory : FSharpFunc<Unit, Ply<IProviderFolderNamesService>>
    {
        private readonly GmailDataConnector connector;

        internal GmailDriverServiceFactory(GmailDataConnector connector)
        {
            this.connector = connector;
        }

        public override Ply<IProviderFolderNamesService> Invoke(Unit unit) => Await(OpenGmailProviderAsync(CancellationToken.None, this.connector));
    }

    /// <summary>The labels of a Gmail mailbox read through the Gmail driver, with the caller's cancellation token.</summary>
    internal sealed class GmailFolderServiceStep : FSharpFunc<Unit, Ply<IProviderFolderNamesService>>
    {
        private readonly EmailFolderNamesService service;
        private readonly CancellationToken cancellationToken;
        private readonly GmailDataConnector connector;

        internal GmailFolderServiceStep(EmailFolderNamesService service, CancellationToken cancellationToken, GmailDataConnector connector)
        {
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.connector = connector;
        }

        public override Ply<IProviderFolderNamesService> Invoke(Unit unit) => Await(OpenGmailProviderAsync(this.cancellationToken, this.connector));
    }

    private static async Task<IProviderFolderNamesService> OpenGmailProviderAsync(CancellationToken cancellationToken, GmailDataConnector connector)
    {
        IEmailServiceFactory<GmLabel, GmailMessageIdentity, string> factory =
            await GmailEmailServiceFactory.CreateAsync(cancellationToken, connector, EmailFolderDefinition.Inbox).ConfigureAwait(false);
        return (IProviderFolderNamesService)factory.CreateFoldersService();
    }

    /// <summary>The folders of a mail server's mailbox read over IMAP, with the service's certificate check.</summary>
    internal sealed class EmailFolderServiceStep : FSharpFunc<Unit, Ply<IProviderFolderNamesService>>
    {
        private readonly EmailFolderNamesService service;
        private readonly CancellationToken cancellationToken;
        private readonly EmailDataConnector connector;

        internal EmailFolderServiceStep(EmailFolderNamesService service, CancellationToken cancellationToken, EmailDataConnector connector)
        {
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.connector = connector;
        }

        public override Ply<IProviderFolderNamesService> Invoke(Unit unit) =>
            Await(OpenImapProviderAsync(this.service, this.cancellationToken, this.connector));
    }

    private static async Task<IProviderFolderNamesService> OpenImapProviderAsync(EmailFolderNamesService service, CancellationToken cancellationToken, EmailDataConnector connector)
    {
        ImapFolderSource source = await ImapFolderSource.OpenAsync(cancellationToken, service.CertificateValidator, connector, EmailFolderDefinition.Inbox).ConfigureAwait(false);
        return source.GetImapService();
    }
}
