/*
 * Wraps an inner HTTP handler so that a request is sent again after a delay when sending throws,
 * or when the response status is gateway timeout, request timeout, service unavailable or bad
 * gateway. SendAsync loops and asks a new delay calculator for the next wait after each failed
 * attempt. When the calculator returns no further wait, ThrowResultException turns the last
 * failure into a plain Exception. Responses with any other status go back to the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.RestApi
{

	public class RetryHandler : DelegatingHandler
	{
		private readonly int _retryCount;
		/// <summary>
		/// These are the statuses treated as transient. The set is static, so every handler
		/// instance shares it.
		/// </summary>
		private static HashSet<HttpStatusCode> _retryStatusCodes = new HashSet<HttpStatusCode> { HttpStatusCode.GatewayTimeout, HttpStatusCode.RequestTimeout, HttpStatusCode.ServiceUnavailable, HttpStatusCode.BadGateway };

		public RetryHandler(HttpMessageHandler messageHandler, int retryCount = 3) : base(messageHandler)
		{
			_retryCount = retryCount;
		}

		public int RetryCount => _retryCount;

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// A new calculator is created for each call, so one request's retries never use up
			// another request's budget.
			var delayCalculator = new ExponentialDelayCalculator(RetryCount);

			while (true)
			{
				Exception caughtException = null;
				var result = default(HttpResponseMessage);
				HttpStatusCode? retryStatusCode = null;

				cancellationToken.ThrowIfCancellationRequested();

				try
				{
					result = await base.SendAsync(request, cancellationToken);

					if (!_retryStatusCodes.Contains(result.StatusCode))
					{
						return result;
					}

					retryStatusCode = result.StatusCode;
					// The rejected response is disposed before the next attempt. If the retries
					// run out on one of these statuses, the caller gets an exception instead of
					// the response.
					result.Dispose();
				}
				catch (Exception ex)
				{
					caughtException = ex;
				}

				// This check is repeated because the catch above also catches cancellation.
				// Without it, a cancelled send would go on to a delay or a retry instead of ending
				// as a cancellation.
				cancellationToken.ThrowIfCancellationRequested();

				if (delayCalculator.TryCalculateNextRun(out var delayTimeSpan))
				{
					await Task.Delay(delayTimeSpan, cancellationToken);
				}
				else
				{
					ThrowResultException(delayCalculator, caughtException, retryStatusCode);
				}
			}
		}

		private static void ThrowResultException(ExponentialDelayCalculator delayCalculator, Exception caughtException, HttpStatusCode? retryStatusCode)
		{
			var exceptionMessageStr = string.Empty;
			// Example: if MaxRetryCount is 3 and the last response is 503, the message becomes
			// "Unexpected HTTP response status ServiceUnavailable Retried 3 times."
			if (delayCalculator.MaxRetryCount > 1)
			{
				exceptionMessageStr += $" Retried {delayCalculator.MaxRetryCount} times.";
			}

			var exceptionToThrow = default(Exception);
			if (caughtException != null)
			{
				// When the caught exception wraps another one, the inner exception's message is
				// used.
				if (caughtException.InnerException != null)
				{
					exceptionMessageStr = caughtException.InnerException.Message + exceptionMessageStr;
				}
				else
				{
					exceptionMessageStr = caughtException.Message + exceptionMessageStr;
				}
			}
			else if (retryStatusCode.HasValue)
			{
				exceptionMessageStr = "Unexpected HTTP response status " + retryStatusCode.Value.ToString() + exceptionMessageStr;
			}
			else
			{
				exceptionMessageStr = @"Unexpected exception" + exceptionMessageStr;
			}

			exceptionToThrow = new Exception(exceptionMessageStr);
			throw exceptionToThrow;
		}
	}
}
