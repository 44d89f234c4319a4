/*
 * Keeps computation input data in a time-limited dictionary under a random token, so the data can
 * later be fetched by that token alone. Link stores the data for 24 hours and wraps an optional
 * link in a disposable container; disposing the container calls OnDispose, which removes the
 * entry. Retrieve looks the token up and returns the stored stream. If the stream, after
 * unwrapping one nested layer, has the type of Stream.Null, nothing is stored and the container
 * holds None.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Helper;
using Morph.FSContracts;
using System;
using System.Security.Cryptography;
using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class RunSessionInputDataStorage: IRunSessionInputDataStorage
    {
        readonly ITTLConcurrentDictionary<string, ComputationInputData> _dictionary;

        readonly TimeSpan _defaultTtl = TimeSpan.FromHours(24);

        /// <summary>
        /// Cached so Link can tell an empty input stream apart by type instead of by reference.
        /// </summary>
        readonly Type _nullStreamType = Stream.Null.GetType();

        public RunSessionInputDataStorage(ITTLConcurrentDictionary<string, ComputationInputData> dictionary)
        {
            _dictionary = dictionary;
        }

        public DisposableContainer<Microsoft.FSharp.Core.FSharpOption<InputDataStreamLink>> Link(ComputationInputData computationInputData)
        {
            if (computationInputData == null) {
                throw new ArgumentNullException(nameof(computationInputData));
            }

            Stream stream = computationInputData.Stream;

            // Unwraps one level so that a wrapper around Stream.Null is also treated as having no
            // input.
            if (stream is IHaveNestedStream streamWithNested) {
                stream = streamWithNested.NestedStream;
            }

            // Any stream whose type differs from the null stream's type is stored, even a stream
            // of length zero.
            if (stream.GetType() != this._nullStreamType) {
                // The token is 32 random bytes made URL-safe by ConvertHelper, with a "stream_"
                // prefix.
                string id = "stream_" + GenerateId(32);
                _dictionary.AddOrUpdate(id, computationInputData, DateTime.UtcNow.Add(_defaultTtl));
                var inputDataStreamLink = new InputDataStreamLink(id, computationInputData.CharSet, computationInputData.BindToParameter);
                return new DisposableContainer<Microsoft.FSharp.Core.FSharpOption<InputDataStreamLink>>(Microsoft.FSharp.Core.FSharpOption<InputDataStreamLink>.Some(inputDataStreamLink), OnDispose);
            } else { 
                return new DisposableContainer<Microsoft.FSharp.Core.FSharpOption<InputDataStreamLink>>(Microsoft.FSharp.Core.FSharpOption<InputDataStreamLink>.None, OnDispose);
            }
        }

        /// <summary>
        /// Receives the same option that the container holds; for None there is no entry, so
        /// nothing is removed.
        /// </summary>
        void OnDispose(Microsoft.FSharp.Core.FSharpOption<InputDataStreamLink> link)
        {
            if (link.IsSome()) {
                this.TryRemove(link.Value.InputDataStreamToken);
            }
        }

        public Stream Retrieve(string inputDataToken)
        {
            if (inputDataToken == null) {
                throw new ArgumentNullException(nameof(inputDataToken));
            }
            // The lookup does not remove the entry, so a token can be read again until the
            // container is disposed or the 24-hour TTL expires.
            if (this._dictionary.TryGetValue(inputDataToken, out ComputationInputData input)) {
                return input.Stream;
            } else {
                throw new Exception("Input data too large or already obtained.");
            }
        }

        bool TryRemove(string inputDataToken)
        {
            if (inputDataToken == null) {
                throw new ArgumentNullException(nameof(inputDataToken));
            }
            return this._dictionary.TryRemoveItem(inputDataToken, out _);
        }

        /// <summary>
        /// Uses a cryptographic random source, so tokens cannot be guessed from earlier ones.
        /// </summary>
        static string GenerateId(int bytes)
        {
            return ConvertHelper.ToBase64StringUrlSafe(RandomNumberGenerator.GetBytes(bytes));
        }
    }
}
