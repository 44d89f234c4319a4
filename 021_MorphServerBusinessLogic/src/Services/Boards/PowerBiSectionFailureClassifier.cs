using System.Net;
using Microsoft.Identity.Client;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Client;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// Classifies a <see cref="Exception"/> raised while reading or embedding a boards Power BI
/// section into a safe, user-facing <see cref="PowerBiEmbeddingFailure"/> and message.
/// </summary>
/// <remarks>
/// Pure static helper with no I/O and no dependencies, so the classification can be covered
/// by unit tests without mocking the Power BI client. The undiagnosed fallback yields
/// <see cref="PowerBiEmbeddingFailure.Unknown"/>.
/// </remarks>
internal static class PowerBiSectionFailureClassifier
{
	private const string RejectedMessage =
		"Power BI did not allow this dashboard to be embedded. Check the connector's access to the workspace and that the workspace is on a capacity that supports embedding.";

	/// <summary>
	/// Maps <paramref name="exception"/> to a failure classification, a safe user-facing
	/// message, and the retry delay in seconds when Power BI reported one.
	/// </summary>
	public static (PowerBiEmbeddingFailure Failure, string Message, int? RetryAfterSeconds) Classify(Exception exception)
	{
		// Specific diagnosis carried by the exception wins over what the exception type implies.
		if (exception is PowerBiEmbeddingException rejected)
		{
			// The exception already carries its own classification and message, so they pass
			// through unchanged.
			return (rejected.Failure, rejected.Message, rejected.RetryAfterSeconds);
		}

		if (exception is ApiNotFoundException notFound)
		{
			return (PowerBiEmbeddingFailure.NotFound, notFound.Message, null);
		}

		if (exception is ApiBadRequestException bad)
		{
			// A bad request is treated like a missing object rather than a refusal, unlike the
			// same status arriving through the provider branch below.
			return (PowerBiEmbeddingFailure.NotFound, bad.Message, null);
		}

		// Match MsalUiRequiredException and PowerBiTokenExpiredException explicitly, and
		// MsalException as the broader interactive OAuth failure category.
		if (exception is MsalUiRequiredException or PowerBiTokenExpiredException)
		{
			return (PowerBiEmbeddingFailure.ExpiredCredentials,
				"The Power BI connector needs to be authorized again. Ask its owner to reauthorize it.", null);
		}

		// Must stay after the MsalUiRequiredException check, which derives from MsalException and
		// would otherwise get the credentials message instead of the reauthorize one.
		if (exception is MsalException)
		{
			return (PowerBiEmbeddingFailure.ExpiredCredentials,
				"The Power BI connector could not sign in to Microsoft. Check its credentials.", null);
		}

		if (exception is PowerBiUnauthorizedException)
		{
			return (PowerBiEmbeddingFailure.Rejected, RejectedMessage, null);
		}

		// Kept last among the type checks so the more specific exceptions above are matched first.
		if (exception is PowerBiExceptionBaseException provider)
		{
			return ClassifyProviderException(provider);
		}

		// Anything unrecognised gets a generic message so no internal detail is shown.
		return (PowerBiEmbeddingFailure.Unknown, "The Power BI dashboard could not be loaded.", null);
	}

	private static (PowerBiEmbeddingFailure Failure, string Message, int? RetryAfterSeconds) ClassifyProviderException(
		PowerBiExceptionBaseException exception)
	{
		// Only the HTTP status is consulted; the provider's own message never reaches the user,
		// and no retry delay is reported here.
		return exception.HttpCode switch
		{
			// 429 Too Many Requests and the transient Power BI service statuses.
			HttpStatusCode.TooManyRequests
				or HttpStatusCode.BadGateway
				or HttpStatusCode.ServiceUnavailable
				or HttpStatusCode.GatewayTimeout
				=> (PowerBiEmbeddingFailure.Busy,
					"Power BI is currently unavailable. Try again shortly.", null),

			// Statuses with which Power BI refused the request.
			HttpStatusCode.BadRequest
				or HttpStatusCode.Unauthorized
				or HttpStatusCode.Forbidden
				or HttpStatusCode.NotFound
				=> (PowerBiEmbeddingFailure.Rejected, RejectedMessage, null),

			_ => (PowerBiEmbeddingFailure.Unknown, "The Power BI dashboard could not be loaded.", null),
		};
	}
}
