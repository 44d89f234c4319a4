/*
 * Declares a stream copy from source to destination with a nullable byte count, a buffer size and
 * cancellation.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IHttpStreamCopierAdapter
    {
        Task CopyToAsync (Stream source, Stream destination, long? count, int bufferSize, CancellationToken cancel);

    }
}
