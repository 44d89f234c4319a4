/*
 * Defines constants for the Tableau REST client: the authentication header name, two request
 * timeout values, and server error codes grouped under ErrorCodes.
 */
namespace Morph.DataDrivers.Tableau.RestApi;

public class RestApiConstants
{
	public const string AUTH_HEADER = "X-Tableau-Auth";

	public const int DEFAULT_REQUEST_TIMEOUT = 30;
	public const int UPLOAD_REQUEST_TIMEOUT = 1800;

	public static class ErrorCodes
	{
		public const string PUBLISHING_ERROR = "400011";

		public const string LOGIN_ERROR = "401001";

		public const string UNAUTHORIZED_ACCESS = "401002";

		public const string WORKBOOK_NOT_FOUND = "404006";

		public const string VIEW_NOT_FOUND = "404011";

		public const string FLOW_NOT_FOUND = "404027";
	}
}
