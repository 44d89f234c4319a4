/*
 * Sealed Power BI exception whose constructor passes null as the error detail to the base
 * exception.
 */
namespace Morph.DataDrivers.PowerBi.Client
{
	using System.Net;

	public sealed class PowerBiTokenExpiredException : PowerBiExceptionBaseException
	{
		public PowerBiTokenExpiredException(string errorCode, string message, HttpStatusCode httpCode) : base(errorCode, message, null, httpCode)
		{
		}
	}
}
