using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;

/// <summary>
/// Batching strategy that falls back to sending rows one at a time when the supplied predicate says so.
/// </summary>
internal sealed class BatchingFallbackIntegrator<T0, T1> : BatchingFallbackHandler<T0, T1>
{
	/// <summary>
	/// Number of rows each fallback attempt covers, starting at the batch offset.
	/// </summary>
	private readonly int inputsPerCall;
	private readonly Func<BatchingFallbackContext, bool> onBatchFailure;

	public BatchingFallbackIntegrator(int inputsPerCall, Func<BatchingFallbackContext, bool> onBatchFailure)
	{
		// The predicate is required because ShouldFallback has no other rule.
		this.onBatchFailure = onBatchFailure ?? throw new ArgumentNullException(nameof(onBatchFailure));
		this.inputsPerCall = inputsPerCall;
	}

	/// <summary>
	/// Falls back iff the supplied predicate says so.
	/// </summary>
	public override bool ShouldFallback(BatchingFallbackContext context) => onBatchFailure.Invoke(context);

	/// <summary>
	/// Fallback path — issues up to {inputsPerCall} sequential requests, one per row,
	/// returning the aggregated per-row pass / fail results.
	/// </summary>
	public override async System.Threading.Tasks.Task<BatchingOutcome> SendFallbackAsync(Dataset visibleInput, int offset, IntegratorContext context, RowObjectMapper<T0, T1> commandBuilder, HttpMethod method, BatchingFallbackContext handlerContext, IntegratorRequestService requestService, CancellationToken cancellationToken)
	{
		var perRowResults = new List<BatchingOutcome.BatchingEntry>();
		for (var i = 0; i < inputsPerCall; i++)
		{
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				// Each request carries exactly one row, at offset + i.
				var jObj = commandBuilder.BuildCommand(context, visibleInput, offset + i, 1, cancellationToken);
				if (jObj == null)
				{
					// Rows for which no command is built get no entry, so later entries shift and
					// the returned end offset falls short by that many rows.
					continue;
				}

				await requestService.CustomRequest(context, method)
					.WithBody(jObj)
					.ExecuteGetJToken(cancellationToken);
				perRowResults.Add(BatchingOutcome.BatchingEntry.CreateDefault());
			}
			catch (ApiException ex)
			{
				perRowResults.Add(BatchingOutcome.BatchingEntry.FromText(ex.Message));
			}
		}

		// The next offset is counted from recorded results, not from inputsPerCall.
		return BatchingOutcome.Create(offset + perRowResults.Count, perRowResults);
	}
}
