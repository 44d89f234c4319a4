/*
 * Adds one file stream, with its original name and id, to a slot of an upload; all properties
 * start null.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;

using System.IO;

public class UploadAddFileRequest
{
	public string UploadSlotId { get; set; } = null;

	public string UploadId { get; set; } = null;

	public string OriginalFileName { get; set; } = null;

	public Stream FileStream { get; set; } = null;

	public string UploadedFileId { get; set; } = null;
}
