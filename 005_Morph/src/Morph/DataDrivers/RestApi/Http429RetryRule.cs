using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// Implements a retry rule in case of HTTP 429 (Too Many requests).
	/// Due to the fact that HTTP 429 logic is more-less standardized, there is no need to configure it or to extend.
	/// </summary>
	public class Http429RetryRule : IHandlingRule
	{
		private HttpStatusCode TooManyRequests = HttpStatusCode.TooManyRequests;

		/// <summary>
		/// Six attempts including the first 429, so up to five backoff waits of 2, 4, 8, 16 and 32
		/// s, plus jitter.
		/// </summary>
		object IHandlingRule.BuildInitialState() => new DelayCalculatorHolder(6);

		bool IHandlingRule.CanHandle(HttpResponseMessage response) => response.StatusCode == TooManyRequests;

		async Task<NextAction> IHandlingRule.Handle(object state, HttpResponseMessage response, CancellationToken cancellationToken)
		{
			if (((IHandlingRule) this).CanHandle(response))
			{
				// Local function to avoid code duplication.
				async Task<NextAction> DecideAsync()
				{
					// Calculating the next period
					// ReSharper disable once SuspiciousTypeConversion.Global
					if (state is DelayCalculatorHolder st && st != null 
					    && st.GetDelayCalculator().Value.TryCalculateNextRun(out var delay))
					{
						// Cancellation during the wait throws instead of retrying.
						await Task.Delay(delay, cancellationToken);

						return NextAction.Retry;
					}

					// Also reached when the state is not the expected holder.
					return NextAction.FinishNReturn;
				}
				
				// Checking the Retry-After header if it is present
				if ( response.Headers.TryGetValues("Retry-After", out var values)
				  && values.Count() > 0)
				{
					// Only the first Retry-After value is considered.
					var thetaHeader = values.First();

					// Honoring the delay which the server asked for
					if ( TryGetDelayInterval(thetaHeader, out var delaySpan)
					  && delaySpan > TimeSpan.Zero)
					{
						// The server's own delay takes precedence and does not use up a backoff
						// attempt, so the server can extend retries indefinitely.
						await Task.Delay(delaySpan, cancellationToken);

						return NextAction.Retry;
					}
					else
						return await DecideAsync();
				}
				else
					return await DecideAsync();
			}

			return NextAction.FinishNReturn;
		}

		private bool TryGetDelayInterval(string retryAfter, out TimeSpan delay)
		{
			if (TryParseRetryConditionAsDate(retryAfter, out var retryWhen))
			{
				// The parsed date is compared with local time.
				var howLongMore = retryWhen - DateTime.Now;
				if (howLongMore > TimeSpan.Zero)
				{
					delay = howLongMore;
					return true;
				}
				else
				{
					delay = TimeSpan.Zero;
					return false;
				}
			}

			// The delta-seconds form. A negative value parses but is rejected by the positive
			// check in the caller.
			if (int.TryParse(retryAfter, out var howmanySeconds))
			{
				delay = TimeSpan.FromSeconds(howmanySeconds);
				return true;
			}

			delay = TimeSpan.Zero;
			return false;
		}

		private bool TryParseRetryConditionAsDate(string retryAfter, out DateTime retryWhen)
		{
			// "r" is the RFC 1123 format HTTP uses for dates, for example "Tue, 15 Nov 1994
			// 08:12:31 GMT".
			return DateTime.TryParseExact(
								retryAfter, 
								"r", 
								CultureInfo.InvariantCulture.DateTimeFormat, 
								DateTimeStyles.AssumeUniversal, 
								out retryWhen);
		}

		/// <summary>
		/// State stab to store the exponential delay calculator.
		/// </summary>
		private sealed class DelayCalculatorHolder
		{
			private readonly Lazy<ExponentialDelayCalculator> exp;
			
			public DelayCalculatorHolder(int rc)
			{
				// The calculator is created on first use and then shared by every retry of this
				// one call.
				exp = new Lazy<ExponentialDelayCalculator>(() => new ExponentialDelayCalculator(rc));
			}

			public Lazy<ExponentialDelayCalculator> GetDelayCalculator() => exp;
		}
	}
}
