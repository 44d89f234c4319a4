using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// Implements a configurable HTTP handler.
	/// </summary>
	public sealed class ConfigurableHttpHandler : DelegatingHandler
	{
		private readonly IHandlingRule[] rules;

		/// <summary>
		/// Create a handler for <see cref="HttpClient"/>s.
		/// No need to use this constructor for a typical dependency injection container.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="rules"/> is <see langword="null"/>.</exception>
		public ConfigurableHttpHandler(IEnumerable<IHandlingRule> rules)
		{
			this.rules = rules.ToArray() ?? throw new ArgumentNullException(nameof(rules));
		}

		/// <summary>
		/// Create a handler for <see cref="HttpClient"/>s.
		/// </summary>
		/// <param name="httpMessageHandler">A handler which makes HTTP calls.</param>
		/// <exception cref="ArgumentNullException"><paramref name="rules"/> is <see langword="null"/>.</exception>
		public ConfigurableHttpHandler(IEnumerable<IHandlingRule> rules, HttpMessageHandler httpMessageHandler) : base(httpMessageHandler)
		{
			this.rules = rules.ToArray() ?? throw new ArgumentNullException(nameof(rules));
		}

		/// <summary>
		/// Resends the same request until no rule claims the response or a rule says to stop. Each
		/// rule gets its own state, built once per call and kept across retries, so per-rule
		/// counters span the whole call.
		/// </summary>
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// One time initialization of a handling rule state
			Dictionary<IHandlingRule, object> handlerStates = null;
			try
			{
				while (true)
				{
					// Checking the cancellation token before every HTTP call.
					cancellationToken.ThrowIfCancellationRequested();

					// Making the HTTP call.
					var response = await base.SendAsync(request, cancellationToken);

					// Getting the rule for the response.
					var next = rules.FirstOrDefault(x => x.CanHandle(response));

					// Either returning the response as it is, or looping for another try.
					if (next == null)
					{
						// No rule applies, so the response goes back to the caller undisposed.
						return response;
					}

					if (handlerStates == null)
					{
						handlerStates = new Dictionary<IHandlingRule, object>();
					}

					// Ensuring that we have a state which is dedicated to the given handling rule
					object handlingRoleState;
					// The state is built lazily, the first time a rule matches in this call.
					if (!handlerStates.TryGetValue(next, out handlingRoleState))
					{
						handlingRoleState = handlerStates[next] = next.BuildInitialState();
					}

					switch (await next.Handle(handlingRoleState, response, cancellationToken))
					{
						// Going the next cycle loop means making a yet another HTTP retry.
						case NextAction.Retry:

							// Disposal of response stuff which is prevoiusly created.
							response.Dispose();

							// Repeating...
							break;

						case NextAction.FinishNReturn:
							// The caller receives the last response, such as the final 429, and
							// owns its disposal.
							return response;

						default:
							// Any other action makes another HTTP call.
							break;
					}
				}
			}
			finally
			{
				// The states live only for this call, so concurrent sends through one handler
				// never share retry counters.
				if (handlerStates != null)
				{
					handlerStates.Clear();
					handlerStates = null;
				}
			}
		}
	}
}
