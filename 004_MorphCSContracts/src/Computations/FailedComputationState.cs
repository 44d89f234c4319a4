/*
 * Final state of a failed computation. It holds an array of error details, a journal entry id and
 * an optional finish time, and it reports IsCompletedOrFailed as true.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class FailedComputationState : ComputationStateBase, IComputationStateWithFinishTime
{
	/// <summary>
	/// This array has no initializer, so it is null until set, unlike the arrays in
	/// ComputationItem.
	/// </summary>
	private ComputationErrorInfo[] errors;

	private string journalEntryId;

	private DateTime? finishTimestamp;

	public ComputationErrorInfo[] Errors
	{
		get
		{
			return errors;
		}
		set
		{
			errors = value;
		}
	}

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
