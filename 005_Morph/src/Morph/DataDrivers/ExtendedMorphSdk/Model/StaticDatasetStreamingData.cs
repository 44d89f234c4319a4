/*
 * Wraps an open stream together with its file name and an optional size and last-modified time.
 * The constructor rejects a null stream or name, and Dispose closes the stream and clears the
 * reference.
 */
using System;
using System.IO;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    /// <summary>
    /// DTO encapsulating data needed for streaming static dataset to client.
    /// Caller is responsible for disposing it.
    /// </summary>
    public sealed class StaticDatasetStreamingData : IDisposable
    {
        private Stream _stream;
        private readonly string _fileName;
        private readonly DateTime? _lastModified;
        private readonly long? _fileSize;
        public StaticDatasetStreamingData(
            Stream stream,
            string fileName,
            long? fileSize,
            DateTime? lastModified)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            _fileSize = fileSize;
            _lastModified = lastModified;
        }

        public Stream Stream
        {
            get => _stream;
            // The setter is private, so only the constructor and Dispose can replace the stream.
            private set
            {
                _stream = value;
            }
        }

        public string FileName => _fileName;
        public DateTime? LastModified => _lastModified;
        public long? FileSize => _fileSize;

        public void Dispose()
        {
            // This check makes repeat calls harmless, because after the first call Stream is null
            // and later calls return at once.
            if (Stream == null)
            {
                return;
            }

            Stream.Dispose();
            // After disposal the getter returns null, so reading Stream afterward yields null
            // rather than a closed stream.
            Stream = null;
        }
    }
}
