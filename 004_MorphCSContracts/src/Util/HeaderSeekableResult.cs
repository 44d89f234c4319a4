using System;
using System.IO;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.ProgramControl
{
    /// <summary>
    /// The seekable copy of a stream's first bytes (SeekableStreamStorage.MakeSeekableForHeaderAsync), and whether the
    /// copy stopped at the requested size (CapReached), so that the source may hold more. Disposing it disposes the copy.
    /// </summary>
    public sealed class HeaderSeekableResult : IDisposable, IAsyncDisposable
    {
        private readonly SeekableWrapper wrapper;

        public HeaderSeekableResult(SeekableWrapper wrapper, bool capReached)
        {
            this.wrapper = wrapper;
            CapReached = capReached;
        }

        public Stream Stream => wrapper.Stream;

        public bool CapReached { get; }

        public void Dispose()
        {
            wrapper.Dispose();
        }

        public ValueTask DisposeAsync()
        {
            return wrapper.DisposeAsync();
        }
    }
}
