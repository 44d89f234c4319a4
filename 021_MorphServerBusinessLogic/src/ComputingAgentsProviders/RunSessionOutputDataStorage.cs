/*
 * Hands a run session's output stream to a reader through mailboxes keyed by random tokens.
 * CreatePartialResultMailbox registers a mailbox in a TTL dictionary. Save finds the mailbox by
 * token, hands the stream over, waits until the reader disposes the container it got from
 * GetOutputStream, and then disposes the stream. Drop fails a waiting reader with the given
 * reason, and disposing a mailbox removes its entry. Writer and reader meet only through the
 * mailbox's completion source and its consumption semaphore.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class RunSessionOutputDataStorage : IRunSessionOutputDataStorage
    {
        private readonly ITTLConcurrentDictionary<string, OutputDataStorageMailbox> _dictionary;
        private readonly IEventBusPipe<RunSessionOutputDataStorage> _eventBusPipe;
        private readonly TimeSpan _defaultTtl = TimeSpan.FromHours(24);

        public RunSessionOutputDataStorage(ITTLConcurrentDictionary<string,OutputDataStorageMailbox> dictionary, IEventBusPipe<RunSessionOutputDataStorage> eventBusPipe)
        {
            _dictionary = dictionary;
            _eventBusPipe = eventBusPipe;
        }

        public async Task<string>  Save(string outputDataToken, Stream stream, CancellationToken cancellationToken)
        {
            if (outputDataToken == null) throw new ArgumentNullException(nameof(outputDataToken));
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            // With no mailbox for the token, whether never created or already removed, the stream
            // is disposed at once and nothing waits.
            if (_dictionary.TryGetValue(outputDataToken, out var storageMailbox))
            {
                storageMailbox.SetOutputStream(stream);
                try
                {
                    // Blocks the writer until the reader disposes its container, so the stream
                    // stays open while it is being read.
                    await storageMailbox.WaitConsumption(cancellationToken);
                }
                catch
                {
                    // On cancellation or failure the stream is still disposed before the exception
                    // is rethrown.
                    stream.Dispose();
                    throw;
                }
            }

            stream.Dispose();
            return "";
        }


        public bool TryRemove(string inputDataToken)
        {
            if (inputDataToken == null) throw new ArgumentNullException(nameof(inputDataToken));

            if (_dictionary.TryRemoveItem(inputDataToken, out var mailbox))
            {
                return true;
            }

            return false;
        }

        public OutputDataStorageMailbox CreatePartialResultMailbox()
        {
            // 32 random bytes from a cryptographic generator, URL-safe Base64 encoded and prefixed
            // with resmb_, make token collisions between mailboxes unlikely.
            var token = $"resmb_{GenerateId(32)}";
            var mailbox = new OutputDataStorageMailbox(token, this);
            _dictionary.AddOrUpdate(token, mailbox, DateTime.UtcNow.Add(_defaultTtl));
            return mailbox;
        }

        public Task Drop(string outputDataToken, string reason)
        {
            try
            {
                if (_dictionary.TryGetValue(outputDataToken, out var mailbox))
                {
                    // Faulting the completion source makes a pending or later GetOutputStream
                    // throw with the reason. The mailbox itself stays in the dictionary.
                    mailbox.SetDropped(reason);
                    _eventBusPipe.LogError($"Partial output mailbox dropped:{reason}");
                }
            }
            catch (Exception)
            {
                
            }

            return Task.CompletedTask;
        }

        private static string GenerateId(int bytes)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                var data = new byte[bytes];

                // Fill the buffer with the generated data
                rng.GetBytes(data);
                return ConvertHelper.ToBase64StringUrlSafe(data);
            }
        }
    }



    public class OutputDataStorageMailbox: IOutputDataStorageMailboxStreamReader, IDisposable
    {
        /// <summary>
        /// Completes at most once. Whichever comes first of SetOutputStream, SetDropped or a
        /// cancelled GetOutputStream decides the outcome, and later Try calls are ignored.
        /// </summary>
        private TaskCompletionSource<Stream> OutputStream { get; } = new TaskCompletionSource<Stream>();
        /// <summary>
        /// Starts at zero with a maximum of one. It is released when the reader disposes its
        /// container, which lets WaitConsumption finish.
        /// </summary>
        private SemaphoreSlim _consumed = new SemaphoreSlim(0, 1);
        private IRunSessionOutputDataStorage _sessionOutputDataStorage;

        public string InputDataToken { get; }
       
        public OutputDataStorageMailbox(string inputDataToken, IRunSessionOutputDataStorage sessionOutputDataStorage)
        {
            _sessionOutputDataStorage = sessionOutputDataStorage;
            InputDataToken = inputDataToken ?? throw new ArgumentNullException(nameof(inputDataToken));
        }

        public async Task<DisposableContainer<Stream>> GetOutputStream(CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(delegate
            {
                // Cancelling the token cancels the mailbox's shared completion source, not just
                // this wait, so the mailbox can no longer deliver a stream afterwards.
                OutputStream.TrySetCanceled();
            }))
            {
                var stream = await OutputStream.Task;
                // The container's dispose callback signals consumption, which lets Save dispose
                // the stream; the caller must dispose the container when done reading.
                return new DisposableContainer<Stream>(stream, _ => SetConsumed());
            }
        }

        public void SetOutputStream(Stream stream)
        {
            OutputStream.TrySetResult(stream);
        }

        public void SetDropped(string reason)
        {
            OutputStream.TrySetException(new Exception(reason));
        }

        public async Task WaitConsumption(CancellationToken cancellationToken)
        {
            await _consumed.WaitAsync(cancellationToken).ConfigureAwait(false);
        }


        private void SetConsumed()
        {
            _consumed.Release();
        }

        public void Dispose()
        {
            try
            {
                // Removes this token from the storage, then clears the reference so that a
                // repeated Dispose does not remove it again.
                _sessionOutputDataStorage?.TryRemove(InputDataToken);
                _consumed?.Dispose();
                _sessionOutputDataStorage = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
