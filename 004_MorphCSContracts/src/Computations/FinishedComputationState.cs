/*
 * Finished state holding a result-obtaining token and an optional finish time. It reports
 * IsCompletedOrFailed as true, but it does not implement ISuccessComputationState.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class FinishedComputationState : ComputationStateBase, IComputationStateWithFinishTime
{
	private string resultObtainingToken;

	private DateTime? finishTimestamp;

	public string ResultObtainingToken
	{
		get
		{
			return resultObtainingToken;
		}
		set
		{
			resultObtainingToken = value;
		}
	}

	public override bool? IsCompletedOrFailed => true;

	public DateTime? FinishTimestamp
	{
		get
		{
			return finishTimestamp;
		}
		set
		{
			finishTimestamp = value;
		}
	}
}
