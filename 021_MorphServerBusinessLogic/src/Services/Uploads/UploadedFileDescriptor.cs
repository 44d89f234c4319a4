/*
 * Descriptor of an uploaded file that holds only its id, which starts as null.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;


public class UploadedFileDescriptor
{
	public string Id { get; set; } = null;
}
