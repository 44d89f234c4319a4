/*
 * Wraps each cursor-based email fetch in a fetch object from CursorFetchFactory and starts it as a
 * Task with TplPrimitives.runAsTask. The two public methods take a DataConnectorBase and pass this
 * service along with the connector. The two internal generic methods take an IEmailServiceFactory
 * directly. In both pairs, the initial-state call uses only a fetch window, and the new-messages
 * call also takes the timestamp of the last message already seen.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.Engine.Email.Interfaces;
using Ply;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Engine.Email
{
    [Serializable]
    public class EmailCursorService : IEmailCursorService
    {
        /// <summary>
        /// Left null by the parameterless constructor and set only by the other constructor.
        /// </summary>
        internal ISslCertificateValidator CertificateValidator;

        public EmailCursorService()
        {
        }

        /// <summary>
        /// The validator checks the mail server's certificate when an IMAP connector opens its mailbox.
        /// </summary>
        public EmailCursorService(ISslCertificateValidator certificateValidator)
        {
            this.CertificateValidator = certificateValidator;
        }

        /// <summary>
        /// The first fetch has no earlier message to start from, so it is bounded only by
        /// fetchWindow.
        /// </summary>
        internal Task<FetchByCursorResult> FetchInitialStateCore<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory, CancellationToken cancellationToken, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, TimeSpan fetchWindow)
        {
            return TplPrimitives.runAsTask<FetchByCursorResult>(new CursorFetchFactory.FetchWithMinInterval<TFolder, TMessageId, TMessageSimpleId>(factory, cancellationToken, folder, searchFilter, fetchWindow));
        }
        /// <summary>
        /// lastMessageTimestamp is the cursor position, and fetchWindow is passed alongside it to
        /// the fetch object.
        /// </summary>
        internal Task<FetchByCursorResult> FetchNewMessagesCore<TFolder, TMessageId, TMessageSimpleId>(IEmailServiceFactory<TFolder, TMessageId, TMessageSimpleId> factory, CancellationToken cancellationToken, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, DateTime lastMessageTimestamp, TimeSpan fetchWindow)
        {
            return TplPrimitives.runAsTask<FetchByCursorResult>(new CursorFetchFactory.FetchDeferredState<TFolder, TMessageId, TMessageSimpleId>(factory, cancellationToken, folder, searchFilter, lastMessageTimestamp, fetchWindow));
        }
        /// <summary>
        /// Hands this instance to the fetch object, so it can reach the service's state, including
        /// any certificate validator.
        /// </summary>
        public Task<FetchByCursorResult> FetchInitialState(CancellationToken cancellationToken, DataConnectorBase connector, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, TimeSpan fetchWindow)
        {
            return TplPrimitives.runAsTask<FetchByCursorResult>(new CursorFetchFactory.FetchContextCapture(this, cancellationToken, connector, folder, searchFilter, fetchWindow));
        }
        /// <summary>
        /// Same shape as FetchInitialState, with lastMessageTimestamp added as the cursor.
        /// </summary>
        public Task<FetchByCursorResult> FetchNewMessages(CancellationToken cancellationToken, DataConnectorBase connector, EmailFolderDefinition folder, EmailTriggerFilters searchFilter, DateTime lastMessageTimestamp, TimeSpan fetchWindow)
        {
            return TplPrimitives.runAsTask<FetchByCursorResult>(new CursorFetchFactory.DataConnectorFetchContext(this, cancellationToken, connector, folder, searchFilter, lastMessageTimestamp, fetchWindow));
        }
    }
}
