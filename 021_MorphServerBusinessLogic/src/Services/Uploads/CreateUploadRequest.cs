/*
 * Request carrying the target for a new upload; Target starts as null.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;

public class CreateUploadRequest
{
	public UploadTarget Target { get; set; } = null;
}
