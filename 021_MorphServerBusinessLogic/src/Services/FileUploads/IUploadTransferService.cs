/*
 * Transfers an upload flow task asynchronously, and deletes an already transferred upload context
 * from a named space.
 */
namespace Morph.Server.BusinessLogic.Services.FileUploads;

public interface IUploadTransferService
{
    Task TransferUploadAsync(UploadFlowTask uploadFlowTask);
    Task DeleteTransferredUpload(FileUploadContext uploadContext, string spaceName);
}
