/*
 * Holds a license download result as three strings: LicenseBase64, a result type kept as free text
 * rather than an enum, and a message.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class DownloadContentLicenseResultDto
	{
		private string licenseBase64;
		private string resultType;
		private string message;

		public DownloadContentLicenseResultDto()
		{

		}

		public string LicenseBase64 { get => licenseBase64; set => licenseBase64 = value; }

		public string ResultType { get => resultType; set => resultType = value; }

		public string Message { get => message; set => message = value; }
	}
}
