using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.Sdk.Model.InternalModels
{
    /// <summary>A file the server sends: its body as a stream, and the name and length it gave.</summary>
    public sealed class FetchFileStreamData : IDisposable
    {
        public FetchFileStreamData(Stream stream, string fileName, long? fileSize)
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

    /// <summary>A file to send from a stream of known length.</summary>
    public sealed class SendFileStreamData
    {
        public SendFileStreamData(Stream stream, string fileName, long length)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            Length = length;
        }

        public Stream Stream { get; }

        public string FileName { get; }

        public long Length { get; }
    }

    /// <summary>A named form field sent beside a pushed file; the value is a model the REST client serializes as JSON.</summary>
    public sealed class FormValueData
    {
        private FormValueData(string name, object value)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        public static FormValueData OfDto(string name, object dto) => new FormValueData(name, dto);
    }

    /// <summary>Writes the body of an upload into the request stream, as the data is made.</summary>
    public delegate Task PushStreamCallback(Stream stream, CancellationToken cancellationToken);

    /// <summary>A file sent by a callback that writes it while the request goes out.</summary>
    public sealed class PushFileStreamData
    {
        public PushStreamCallback PushCallback { get; set; }

        public string FileName { get; set; }

        /// <summary>The version of the file on the server the upload expects; null sends no condition.</summary>
        public ETag IfMatch { get; set; }
    }
}
