using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.Engine.Email.Interfaces;
using Ply;

namespace Morph.Engine.Email
{
    /// <summary>
    /// Provides methods to query the email folders of a supplier.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class EmailFolderNamesService : IEmailFolderNamesService
    {
        internal ISslCertificateValidator CertificateValidator;

        public EmailFolderNamesService(ISslCertificateValidator certificateValidator)
        {
            this.CertificateValidator = certificateValidator;
        }

        // IEmailFolderNamesService implementations
        Task<IList<string>> IEmailFolderNamesService.GetAllFolderNames(CancellationToken v, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> choice) => this.GetAllFolderNames(v, choice);

        /// <summary>
        /// Returns the names of all the folders in the user's mailbox.
        /// </summary>
        /// <param name="cancellationToken">An instance used to request remote cancellation of the email operation.</param>
        /// <param name="connector">Describes the supplier from whom to read the email. Can be Gmail, a mail server, or Exchange.</param>
        /// <returns>A list of folder names in the mailbox.</returns>
        [CompilationArgumentCounts(new[] { 1, 1 })]
        public Task<IList<string>> GetAllFolderNames(CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector)
        {
            // Nothing is read from the mailbox here. All the work happens in the step object,
            // which also gets the token so the operation can be cancelled.
            return TplPrimitives.runAsTask<IList<string>>(new FolderNamesClosures.ConnectorFolderNamesStep(this, cancellationToken, connector));
        }

        // IEmailFolderNamesService implementations
        Task<bool> IEmailFolderNamesService.IsFolderExists(CancellationToken v, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> choice, string str) => this.IsFolderExists(v, choice, str);

        /// <summary>
        /// Indicates whether the given folder name exists or not.
        /// </summary>
        /// <param name="cancellationToken">An instance used to request remote cancellation of the email operation.</param>
        /// <param name="connector">Describes the supplier from whom to read the email. Can be Gmail, a mail server, or Exchange.</param>
        /// <param name="folderName">The folder to check existence for.</param>
        /// <returns>True if the folder exists.</returns>
        [CompilationArgumentCounts(new[] { 1, 1, 1 })]
        public Task<bool> IsFolderExists(CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector, string folderName)
        {
            // The folder name is passed through unchanged. Any matching rules, such as case, are
            // applied by the step, not here.
            return TplPrimitives.runAsTask<bool>(new FolderNamesClosures.FolderExistsStep(this, cancellationToken, connector, folderName));
        }

        [CompilationArgumentCounts(new[] { 1, 1 })]
        internal Task<IProviderFolderNamesService> ResolveProvider(CancellationToken cancellationToken, FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector> connector)
        {
            GmailDataConnector gmailDataConnector;
            // Choice 2 and choice 3 are tested first, and anything else is treated as choice 1. A
            // null connector fails neither test, so the cast yields null and reading Item throws
            // NullReferenceException.
            if (!(connector is FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of3))
            {
                if (!(connector is FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of3))
                {
                    FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of3 choice1Of = (FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice1Of3)connector;
                    gmailDataConnector = choice1Of.Item;
                    // Gmail with username and password uses a factory that receives neither this
                    // service nor the cancellation token. Other Gmail authentication types get
                    // both.
                    if (gmailDataConnector.AuthenticationType == GmailAuthenticationType.Basic)
                    {
                        gmailDataConnector = choice1Of.Item;
                        return TplPrimitives.runAsTask<IProviderFolderNamesService>(new FolderNamesClosures.GmailDriverServiceFactory(gmailDataConnector));
                    }
                    gmailDataConnector = choice1Of.Item;
                    return TplPrimitives.runAsTask<IProviderFolderNamesService>(new FolderNamesClosures.GmailFolderServiceStep(this, cancellationToken, gmailDataConnector));
                }
                ExchangeDataConnector exchangeConnector = ((FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice3Of3)connector).Item;
                // Connect is called inline, before any task exists. Its failures therefore
                // propagate directly out of ResolveProvider instead of through the returned task,
                // and the token only reaches Connect.
                Microsoft.Exchange.WebServices.Data.ExchangeService exchangeService = ExchangeFolderSource.Connect(exchangeConnector, cancellationToken).Service;
                ExchangeFolderProvider exchangeFolderProvider = ExchangeFolderProvider.Create(exchangeService, exchangeConnector);
                // This wraps the ready provider in an already-completed task, so every branch
                // returns the same Task type.
                TaskCompletionSource<IProviderFolderNamesService> taskCompletionSource = new TaskCompletionSource<IProviderFolderNamesService>();
                taskCompletionSource.SetResult(exchangeFolderProvider);
                return taskCompletionSource.Task;
            }
            EmailDataConnector emailDataConnector = ((FSharpChoice<GmailDataConnector, EmailDataConnector, ExchangeDataConnector>.Choice2Of3)connector).Item;
            return TplPrimitives.runAsTask<IProviderFolderNamesService>(new FolderNamesClosures.EmailFolderServiceStep(this, cancellationToken, emailDataConnector));
        }
    }
}
