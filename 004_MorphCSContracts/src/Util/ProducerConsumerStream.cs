using System.IO;
using System.IO.Pipelines;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// A one-way pipe with two stream ends: what is written to the producer end is read from the consumer end (the
    /// SFTP upload writes into it while the agent reads; a remote download writes into it while the caller reads).
    /// Disposing the producer end ends the data, so the consumer reads to its end; disposing the consumer end ends
    /// the pipe for the producer.
    /// </summary>
    public sealed class ProducerConsumerStream
    {
        private readonly Pipe pipe = new Pipe();

        public Stream GetProducerStream() => pipe.Writer.AsStream();

        public Stream GetConsumerStream() => pipe.Reader.AsStream();
    }
}
