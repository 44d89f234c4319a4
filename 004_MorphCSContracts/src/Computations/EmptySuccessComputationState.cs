/*
 * Success state without dataset details. It holds only a journal entry id and an optional finish
 * time, and it reports IsCompletedOrFailed as true.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class EmptySuccessComputationState : ComputationStateBase, IComputationStateWithFinishTime, ISuccessComputationState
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
