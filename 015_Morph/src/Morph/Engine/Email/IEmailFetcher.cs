/*
 * Defines an asynchronous, disposable contract for reading email, keyed by whatever message
 * identity type the implementation chooses: list identities matching the fetch options, fetch
 * individual messages, and hand back processed identities.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    /// <summary>
    /// Defines an interface for classes for reading email.
    /// </summary>
    public interface IEmailFetcher<MessageIdentity> : IDisposable
    {
        Task<MessageIdentity[]> FetchMessageIdentitiesAsync(FetchEmailOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// The F# option result lets a message come back as None instead of a value.
        /// </summary>
        Task<FSharpOption<FetchedMessage>> FetchMessageAsync(MessageIdentity messageToFetch, CancellationToken cancellationToken);

        /// <summary>
        /// Returns None or the fetched message paired with a string array.
        /// </summary>
        Task<FSharpOption<Tuple<FetchedMessage, string[]>>> FetchMessageAndStoreAttachmentsAsync(MessageIdentity messageToFetch, string strAttachmentStorePath, bool isMergeAttachments, CancellationToken cancellationToken);

        Task AfterFetchAsync(MessageIdentity[] processedMessageIds, FetchEmailOptions fetchOptions, CancellationToken cancellationToken);
    }
}
