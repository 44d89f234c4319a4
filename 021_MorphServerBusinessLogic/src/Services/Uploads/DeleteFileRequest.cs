/*
 * Identifies one uploaded file by slot, upload and file id; all three start null.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;

public class DeleteFileRequest
{
	public string UploadSlotId { get; set; } = null;

	public string UploadId { get; set; } = null;

	public string UploadedFileId { get; set; } = null;
}
