/*
 * Declares creation of an input dataset ticket for a space, which yields a ticket info.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

public interface IInputDatasetTicketService
{
    /// <summary>
    /// This overload starts from an uploaded stream with a nullable file size.
    /// </summary>
    Task<InputDatasetTicketInfo> CreateFromUploadAsync (IServerSpace space, Stream uploadedStream, long? fileSize, CancellationToken token);
    
    /// <summary>
    /// This overload starts from a file already in the space, given by a relative server path.
    /// </summary>
    Task<InputDatasetTicketInfo> CreateFromSpaceFileAsync (IServerSpace space, string relativeServerFilePath, CancellationToken token);
}
