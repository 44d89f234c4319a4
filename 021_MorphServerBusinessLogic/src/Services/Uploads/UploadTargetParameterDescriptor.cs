/*
 * Rules for one target parameter's files: the count limits default to 0 and 10, the size limit to
 * 100, and the extensions to a list of four.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;


public class UploadTargetParameterDescriptor
{
	public string ParameterName { get; set; } = null;

	public int MinFileCount { get; set; } = 0;

	public int MaxFileCount { get; set; } = 10;

	public int MaxFileSizeKB { get; set; } = 100;

	public string[] AllowedExtensions { get; set; } = new string[4] { "zip", "png", "pdf", "docx" };
}
