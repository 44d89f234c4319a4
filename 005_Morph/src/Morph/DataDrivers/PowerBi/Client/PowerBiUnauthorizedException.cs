/*
 * Sealed Power BI exception that passes its error code, message, error detail and HTTP status
 * unchanged to the base constructor.
 */
namespace Morph.DataDrivers.PowerBi.Client
{
	using System.Net;

	public sealed class PowerBiUnauthorizedException : PowerBiExceptionBaseException
	{
		public PowerBiUnauthorizedException(string errorCode, string message, string errorDetail, HttpStatusCode httpCode) : base(errorCode, message, errorDetail, httpCode)
		{
		}
	}
}
