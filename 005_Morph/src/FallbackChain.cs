/*
 * Holds an ordered list of batching handlers and tries them in the order they were added when a
 * batch is sent. UsingDefaultStrategy adds a BatchingCommand of the given batch size, and
 * AddFallbackStrategy appends more handlers; each returns the chain so calls can be chained.
 * ExecuteAsync gives each handler the fallback context left by the one before, and skips a handler
 * whose ShouldFallback rejects that context.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;

/// <summary>
/// Sends a batch through a chain of strategies, falling back to the next one when a strategy asks for it.
/// </summary>
internal sealed class FallbackChain<TSource, TTarget> : IFallbackStrategy<TSource, TTarget>, BatchingStrategyContext<TSource, TTarget>
{
	private readonly List<BatchingFallbackHandler<TSource, TTarget>> _strategies = new List<BatchingFallbackHandler<TSource, TTarget>>();

	IFallbackStrategy<TSource, TTarget> BatchingStrategyContext<TSource, TTarget>.UsingDefaultStrategy(int batchSize)
	{
		_strategies.Add(new BatchingCommand<TSource, TTarget>(batchSize));
		return this;
	}

	IFallbackStrategy<TSource, TTarget> IFallbackStrategy<TSource, TTarget>.AddFallbackStrategy(BatchingFallbackHandler<TSource, TTarget> strategy)
	{
		if (strategy == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523444299));

		// The same handler cannot be added twice, so no handler runs twice in one pass.
		if (_strategies.Contains(strategy))
			throw new Exception(StringResolver.Lookup(-1523444312));

		_strategies.Add(strategy);
		return this;
	}

	internal async Task<BatchingOutcome> ExecuteAsync(
		int batchOffset,
		IntegratorContext context,
		Dataset dataset,
		RowObjectMapper<TSource, TTarget> mapper,
		HttpMethod method,
		IntegratorRequestService requestService,
		CancellationToken ct)
	{
		if (_strategies.Count == 0)
			throw new Exception(StringResolver.Lookup(-1523444098));

		BatchingFallbackContext fallbackContext = BatchingFallbackContext.None;

		foreach (BatchingFallbackHandler<TSource, TTarget> strategy in _strategies)
		{
			ct.ThrowIfCancellationRequested();

			if (!strategy.ShouldFallback(fallbackContext))
				continue;

			BatchingOutcome outcome = await strategy.SendFallbackAsync(dataset, batchOffset, context, mapper, method, fallbackContext, requestService, ct);

			// An outcome of kind None ends the chain at once with an empty outcome.
			if (outcome.GetKind() == BatchingOutcome.BatchingKind.None)
				return BatchingOutcome.Empty();

			if (outcome.GetKind() == BatchingOutcome.BatchingKind.Batched)
			{
				// Items returned plus the offset must equal the outcome's count: offset 100 with
				// 50 items needs a count of 150.
				if (outcome.GetItems().Count + batchOffset != outcome.GetCount())
					throw new Exception(StringResolver.Lookup(-1523444225));

				return outcome;
			}

			// Any other kind hands its fallback context on to the next handler.
			fallbackContext = outcome.GetFallbackContext();
		}

		// If no handler gave a result, the last context, when not null, goes through
		// PropagateAsApiException; if that returns, a fallback outcome with an empty context is
		// returned.
		fallbackContext?.PropagateAsApiException();
		return BatchingOutcome.ForFallback(BatchingFallbackContext.None);
	}
}
