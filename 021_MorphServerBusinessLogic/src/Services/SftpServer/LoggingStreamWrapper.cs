/*
 * Wraps another stream and forwards each Stream member to it unchanged, writing a console line for
 * every property access and method call so the order of operations on the stream can be followed.
 * Read, Seek and Write log their arguments before the call and the outcome after it, while the
 * other members log only the call. Disposing the wrapper disposes the inner stream.
 */
using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class LoggingStreamWrapper(Stream innerStream) : Stream
    {
        /// <summary>
        /// A null inner stream is rejected at construction, so every member below can forward
        /// without checking.
        /// </summary>
        private readonly Stream _innerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));

        /// <summary>
        /// Only logs and never touches the inner stream.
        /// </summary>
        ~LoggingStreamWrapper()
        {
           Console.WriteLine("Finalizer called.");
        }

        public override bool CanRead
        {
            get
            {
                Console.WriteLine("CanRead property accessed.");
                return _innerStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                Console.WriteLine("CanSeek property accessed.");
                return _innerStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                Console.WriteLine("CanWrite property accessed.");
                return _innerStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                Console.WriteLine("Length property accessed.");
                return _innerStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                Console.WriteLine("Position property accessed.");
                return _innerStream.Position;
            }
            set
            {
                Console.WriteLine($"Position property set to {value}.");
                _innerStream.Position = value;
            }
        }

        public override void Flush()
        {
            Console.WriteLine("Flush method called.");
            _innerStream.Flush();
        }

        /// <summary>
        /// Returns the inner stream's byte count as is, so 0 at end of stream, or fewer bytes than
        /// requested, reaches the caller unchanged. If the inner read throws, the second console
        /// line is skipped.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            Console.WriteLine($"Read method called with offset={offset}, count={count}.");
            var bytesRead = _innerStream.Read(buffer, offset, count);
            Console.WriteLine($"Read method returned {bytesRead} bytes.");
            return bytesRead;
        }


        public override long Seek(long offset, SeekOrigin origin)
        {
            Console.WriteLine($"Seek method called with offset={offset}, origin={origin}.");
            var result = _innerStream.Seek(offset, origin);
            Console.WriteLine($"Seek method returned position={result}.");
            return result;
        }

        public override void SetLength(long value)
        {
            Console.WriteLine($"SetLength method called with value={value}.");
            _innerStream.SetLength(value);
        }


        /// <summary>
        /// The completion line appears only when the inner write returns without throwing.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            Console.WriteLine($"Write method called with offset={offset}, count={count}.");
            _innerStream.Write(buffer, offset, count);
            Console.WriteLine("Write method completed.");
        }

        /// <summary>
        /// With disposing true the wrapper takes the inner stream down with it, so the caller must
        /// not keep using that stream afterwards. With disposing false the inner stream is left
        /// alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Console.WriteLine("Dispose method called.");
            if (disposing)
            {
                _innerStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
