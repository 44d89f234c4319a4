using System;
using System.IO;

namespace Morph.Server.Sdk.Model
{
    /// <summary>A file opened for reading on the server; disposing it closes the connection.</summary>
    public class ServerStreamingData : IDisposable
    {
        public ServerStreamingData(Stream stream, string fileName, long? fileSize)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            FileName = fileName;
            FileSize = fileSize;
        }

        public Stream Stream { get; private set; }

        public string FileName { get; }

        public long? FileSize { get; }

        public void Dispose()
        {
            Stream?.Dispose();
            Stream = null;
        }
    }
}
