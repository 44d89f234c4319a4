using System;
using System.IO;
using System.Security.Cryptography;

namespace Morph.CSContracts.Util
{
    public class HashStream : Stream
    {
        private readonly Stream _inner;
        private readonly HashAlgorithm _hasher;
        private byte[] _hash;

        public HashStream(Stream inner, HashAlgorithm hasher)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _hasher = hasher ?? throw new ArgumentNullException(nameof(hasher));
        }

        public byte[] Hash()
        {
            if (_hash == null)
            {
                _hasher.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                _hash = _hasher.Hash;
            }
            return _hash;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _inner.Read(buffer, offset, count);
            if (read > 0)
                _hasher.TransformBlock(buffer, offset, read, null, 0);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _hasher.TransformBlock(buffer, offset, count, null, 0);
            _inner.Write(buffer, offset, count);
        }

        public override void Flush() => _inner.Flush();
        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => _inner.Length;
        public override long Position { get => _inner.Position; set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _hasher.Dispose();
            base.Dispose(disposing);
        }
    }
}
