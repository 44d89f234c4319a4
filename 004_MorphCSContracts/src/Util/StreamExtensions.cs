using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies the rest of <paramref name="source"/> into <paramref name="destination"/> and returns the number of
        /// bytes copied.
        /// </summary>
        public static async Task<long> CopyToStreamAsync(this Stream source, Stream destination, CancellationToken cancellationToken = default)
        {
            byte[] buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                total += read;
            }
            return total;
        }
    }
}
