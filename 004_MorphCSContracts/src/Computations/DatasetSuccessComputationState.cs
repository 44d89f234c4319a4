/*
 * Completed state of a computation that produced a dataset. It holds a journal entry id, a result
 * id, row and column counts and an optional finish time. It reports IsCompletedOrFailed as true
 * and implements both the success and finish-time interfaces.
 */
using System;

namespace Morph.CSContracts.Computations;

public sealed class DatasetSuccessComputationState : ComputationStateBase, IComputationStateWithFinishTime, ISuccessComputationState
{
	private string journalEntryId;

	private string resultId;

	/// <summary>
	/// The counts are plain ints with no checks in this class, and they stay at 0 unless set.
	/// </summary>
	private int rowCount;

	private int columnCount;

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

	public string ResultId
	{
		get
		{
			return resultId;
		}
		set
		{
			resultId = value;
		}
	}

	public int RowCount
	{
		get
		{
			return rowCount;
		}
		set
		{
			rowCount = value;
		}
	}

	public int ColumnCount
	{
		get
		{
			return columnCount;
		}
		set
		{
			columnCount = value;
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
