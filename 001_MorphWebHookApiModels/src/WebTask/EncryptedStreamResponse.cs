/*
 * Pairs a stream with a crypto transform and owns both, disposing them together.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class EncryptedStreamResponse : IDisposable
    {
        private bool _disposed;

        public Stream Stream { get; }
        public ICryptoTransform AesTransformer { get; }

        public EncryptedStreamResponse(Stream stream, ICryptoTransform aesInstance)
        {
            // Null arguments throw at once, so Dispose can call both without null checks.
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            AesTransformer = aesInstance ?? throw new ArgumentNullException(nameof(aesInstance));
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns every Dispose call after the first into a no-op.
            if (!_disposed)
            {
                // The stream and transform are released only on explicit disposal; with disposing
                // false, nothing is touched.
                if (disposing)
                {
                    Stream.Dispose();
                    AesTransformer.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
