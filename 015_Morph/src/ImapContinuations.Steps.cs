// The fields and Invoke bodies of the IMAP open-folder steps declared in
// src/Morph/Engine/Email/ImapSync.cs: connect (with the certificate check), find the folder the
// definition names, open it for reading and writing (the message services mark, move and delete),
// then wrap client, folder lookups and folder in an ImapFolderSource.
using System.Runtime.CompilerServices;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.Engine.Email;
using Ply;

internal static partial class ImapContinuations
{
    internal sealed partial class ValidateCertificateStep
    {
        internal CancellationToken cancellationToken;
        internal ISslCertificateValidator certificateValidator;
        internal IImapDataConnector imapConnector;
        internal EmailFolderDefinition folder;

        /// <summary>
        /// Connects and signs in; the certificate validator checks the server's certificate.
        /// </summary>
        public override Ply<ImapFolderSource> Invoke(Unit unitVar0)
        {
            TaskAwaiter<ImapClient> awaiter = ImapConnector.ConnectImapAsync(cancellationToken, certificateValidator, imapConnector).GetAwaiter();
            return TplPrimitives.Binder<ImapFolderSource>.Await<TaskAwaiter<ImapClient>, ImapClient>(ref awaiter, new ConnectImapStep(cancellationToken, folder, awaiter));
        }
    }

    internal sealed partial class ConnectImapStep
    {
        internal CancellationToken cancellationToken;
        internal EmailFolderDefinition folder;
        internal TaskAwaiter<ImapClient> clientAwaiter;

        /// <summary>
        /// Looks the folder up by its definition over the connected client.
        /// </summary>
        public override Ply<ImapFolderSource> Invoke(Unit unitVar0)
        {
            ImapClient imapClient = clientAwaiter.GetResult();
            var session = new ImapFolderProvider { Client = imapClient };
            TaskAwaiter<ImapFolder> awaiter = ((IFoldersService<ImapFolder>)session).GetFolderByDefinition(cancellationToken, folder).GetAwaiter();
            return TplPrimitives.Binder<ImapFolderSource>.Await<TaskAwaiter<ImapFolder>, ImapFolder>(ref awaiter, new OpenFolderStep(cancellationToken, imapClient, session, awaiter));
        }
    }

    internal sealed partial class OpenFolderStep
    {
        internal CancellationToken cancellationToken;
        internal ImapClient imapClient;
        internal ImapFolderProvider session;
        internal TaskAwaiter<ImapFolder> folderAwaiter;

        public override Ply<ImapFolderSource> Invoke(Unit unitVar0)
        {
            ImapFolder imapFolder = folderAwaiter.GetResult();
            TaskAwaiter<FolderAccess> awaiter = imapFolder.OpenAsync(FolderAccess.ReadWrite, cancellationToken).GetAwaiter();
            return TplPrimitives.Binder<ImapFolderSource>.Await<TaskAwaiter<FolderAccess>, FolderAccess>(ref awaiter, new CheckFolderAccessStep(imapClient, session, imapFolder, awaiter));
        }
    }

    internal sealed partial class CheckFolderAccessStep
    {
        internal ImapClient imapClient;
        internal ImapFolderProvider session;
        internal ImapFolder imapFolder;
        internal TaskAwaiter<FolderAccess> accessAwaiter;

        public override Ply<ImapFolderSource> Invoke(Unit unitVar0) => CreateImapPly(imapClient, session, imapFolder, accessAwaiter.GetResult());
    }
}
