/*
 * Upload slot tied to one target parameter, listing its file descriptors, which start as an empty
 * list.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;

using System.Collections.Generic;

public class UploadSlot
{
	public string Id { get; set; } = null;

	public UploadTargetParameterDescriptor TargetParameter { get; set; } = null;

	public List<UploadedFileDescriptor> Files { get; set; } = new List<UploadedFileDescriptor>();
}
