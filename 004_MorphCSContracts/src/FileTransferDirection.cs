using System.Linq;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts
{
	/// <summary>
	/// Direction of the file transfer i.e. downloading a file or uploading a file
	/// </summary>
	public enum FileTransferDirection
	{
		/// <summary>
		/// Downloading a file from a remote location, e.g. web, FTP site
		/// </summary>
		Download,

		/// <summary>
		/// Uploading a file to a remote location, e.g. web, FTP site
		/// </summary>
		Upload
	}
}
