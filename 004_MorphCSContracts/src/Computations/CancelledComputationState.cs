/*
 * Final state of a cancelled computation. IsCompletedOrFailed is true, and the state carries a
 * journal entry id and an optional finish time, which ComputationItem.FinishTimestamp reads
 * through IComputationStateWithFinishTime.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class CancelledComputationState : ComputationStateBase, IComputationStateWithFinishTime
{
	private string journalEntryId;

	private DateTime? finishTimestamp;

	public string JournalEntryId
	{
		get
		{
			return journalEntryId;
		}
		set
		{
			journalEntryId = value;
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
