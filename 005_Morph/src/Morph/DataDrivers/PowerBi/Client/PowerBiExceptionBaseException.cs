namespace Morph.DataDrivers.PowerBi.Client
{
	using System;
	using System.Net;

	/// <summary>An error the Power BI service answered with: its error code, message and details, and the HTTP status.</summary>
	public abstract class PowerBiExceptionBaseException : Exception
	{
		protected PowerBiExceptionBaseException()
		{
		}

		protected PowerBiExceptionBaseException(string errorCode, string message, string errorDetail, HttpStatusCode httpCode)
			: base(message)
		{
			ErrorCode = errorCode;
			ErrorDetail = errorDetail;
			HttpStatusCode = httpCode;
		}

		public string ErrorCode { get; }

		public string ErrorDetail { get; }

		public HttpStatusCode HttpStatusCode { get; }
	}

	/// <summary>A Power BI error with no exception of its own.</summary>
	public sealed class PowerBiGeneralException : PowerBiExceptionBaseException
	{
		public PowerBiGeneralException(string errorCode, string message, string errorDetail, HttpStatusCode httpCode)
			: base(errorCode, message, errorDetail, httpCode)
		{
		}
	}
}
