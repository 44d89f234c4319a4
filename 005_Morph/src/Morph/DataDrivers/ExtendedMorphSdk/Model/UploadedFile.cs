/*
 * Metadata for an uploaded file; EstimatedSize is nullable, so the size may be unknown.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public class UploadedFile
{
	public string Id { get; set; }
	public string OriginalFileName { get; set; }
	public string OriginalExtension { get; set; }
	public string ContentType { get; set; }
	public long? EstimatedSize { get; set; }
}
