using System.IO;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

/// <summary>
/// The name a user gave an uploaded file, as the uploads keep it (metadata only: the container file is
/// named by the upload id): its last path segment, with the characters a file name cannot hold replaced.
/// </summary>
internal static class FilenameSanitizer
{
	private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();

	public static string Sanitize(string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
		{
			return fileName;
		}
		string name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
		return new string(name.Select(c => InvalidChars.Contains(c) ? '_' : c).ToArray());
	}
}
