using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto {

	/// <summary>
	/// Well-known and supported values of the `error.errorcode` response payload of the topcode `ServiceNotReady`.
	/// </summary>
	public static class ServiceNotReadyErrorCode
	{
		/// <summary>
		/// Tells a client why the service is not ready yet, as it starts or stops.
		/// </summary>
		public static readonly string Starting = "Starting";
		public static readonly string Stopping = "Stopping";
	}
}
